using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// AddPointToConsiderViewModel Class
    /// </summary>
    public class AddPointToConsiderViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Set once from the constructor argument. It stamps the new record's LabID and filters the
        /// generic list request, so both always refer to the same lab.
        /// </summary>
        private int LabId;

        private RelayCommand _AddCommand;
        /// <summary>
        /// Copies the text of the selected generic point into the record. The selection check runs
        /// inside the execute method, which shows a message when nothing is selected.
        /// </summary>
        private RelayCommand _CopyGenericCommand;
        private PointToConsider _PointToConsider;
        /// <summary>
        /// Null until the generic list download completes. It stays null if that download fails,
        /// because the error branch assigns nothing.
        /// </summary>
        private ObservableCollection<GenericPointToConsider> _GenericPointsToConsider;
        /// <summary>
        /// Bound to the view's selection. CopyGenericCommand copies only when this is non-null.
        /// </summary>
        private GenericPointToConsider _selectedGenericPointToConsider;
        /// <summary>
        /// True from the start of an upload until its completion handler runs, whether that request
        /// succeeded or failed.
        /// </summary>
        private bool _IsSaving;

        #endregion //Variables

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AddPointToConsiderViewModel(int labId)
        {
            // Set Props
            LabId = labId;

            // Setup Commands
            SetupCommands();

            // Load Lookups
            LoadLookups();

            // Create blank PointToConsider
            PointToConsider = new PointToConsider();
            // Stamped on the blank record before any save, so a new point starts active and
            // belongs to this dialog's lab. After a successful save the record is the service's
            // copy instead.
            PointToConsider.LabID = labId;
            PointToConsider.Active = true;
        }

        #endregion //Constructors

        #region Setup
        /// <summary>
        /// SetupCommands: Method to initialize property commands for this page
        /// </summary>
        private void SetupCommands()
        {
            // AddCommand
            AddCommand = new RelayCommand(AddCommandExecute);
            // Created without a can-execute predicate, so the button stays enabled and the
            // selection is checked only at execution time.
            CopyGenericCommand = new RelayCommand(CopyGenericCommandExecute);
        }
 
        #endregion //Setup

        #region Properties

        /// <summary>
        /// AddCommand Property
        /// </summary>
        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// AddCommandCanExecute
        /// </summary>
        /// <returns>if Command can execute or not</returns>
        private bool AddCommandCanExecute()
        {
            // Returns true in every state, so every Add reaches AddPointToConsider and IsSaving is
            // the only guard.
            return true;
        }

        /// <summary>
        /// AddCommandExecute
        /// </summary>
        private void AddCommandExecute()
        {
            // Check if command can execute or not
            if (AddCommandCanExecute())
                AddPointToConsider();
            else
                MessageBox.Show("Please enter a Full name.");
        }

        /// <summary>
        /// CopyGenericCommand Property
        /// </summary>
        public RelayCommand CopyGenericCommand
        {
            get
            {
                return _CopyGenericCommand;
            }
            set
            {
                _CopyGenericCommand = value;
                RaisePropertyChanged(() => CopyGenericCommand);
            }
        }

        /// <summary>
        /// CopyGenericCommandCanExecute
        /// </summary>
        /// <returns>if Command can execute or not</returns>
        private bool CopyGenericCommandCanExecute()
        {
            // Check if Row is Selected
            if (SelectedGenericPointToConsider == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// CopyGenericCommandExecute
        /// </summary>
        private void CopyGenericCommandExecute()
        {
            // Check if command can execute or not
            if (CopyGenericCommandCanExecute())
            {
                // Set Name
                PointToConsider.Point = string.Copy(SelectedGenericPointToConsider.GenericPoint);

                // Raise Property Change
                RaisePropertyChanged(() => PointToConsider);
            }
            else
                MessageBox.Show("Please Select a Generic Point to Consider.");
        }

        /// <summary>
        /// PointToConsider Property
        /// </summary>
        public PointToConsider PointToConsider
        {
            get
            {
                return _PointToConsider;
            }
            set 
            { 
                // CopyGenericCommandExecute edits Point on the current instance and raises
                // PointToConsider itself. It must do so because reassigning the same instance here
                // would be skipped by this check.
                if(!Equals(value, PointToConsider))
                {
                    _PointToConsider = value;
                    RaisePropertyChanged(() => PointToConsider);
                }
            }
        }

        /// <summary>
        /// GenericPointsToConsider
        /// </summary>
        public ObservableCollection<GenericPointToConsider> GenericPointsToConsider
        {
            get { return _GenericPointsToConsider; }
            set
            {
                // Check if value is different
                if (!Equals(value, GenericPointsToConsider))
                {
                    // Replaced as a whole by the download handler, so a view sees one collection
                    // swap rather than one add per item.
                    _GenericPointsToConsider = value;
                    RaisePropertyChanged(() => GenericPointsToConsider);
                }
            }
        }

        /// <summary>
        /// SelectedGenericPointToConsider
        /// </summary>
        public GenericPointToConsider SelectedGenericPointToConsider
        {
            get { return _selectedGenericPointToConsider; }
            set
            {
                // Check if value is different
                if (!Equals(value, SelectedGenericPointToConsider))
                {
                    _selectedGenericPointToConsider = value;
                    RaisePropertyChanged(() => SelectedGenericPointToConsider);
                }
            }
        }
    
        /// <summary>
        /// IsSaving Property
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                // Check if value is different
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    // Raised only when the flag flips, so a view bound to IsSaving sees one change
                    // when an upload starts and one when it completes.
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        /// LoadLookups
        /// </summary>
        private void LoadLookups()
        {
            // Load Generic Points to Consider
            LoadGenericPointsToConsider();
        }
        /// <summary>
        /// LoadGenericPointsToConsider
        /// </summary>
        private void LoadGenericPointsToConsider()
        {
            // Get Web Client
            WebClient wc = WebFactory.ReturnWebClient();

            // Add Event Handler
            wc.DownloadStringCompleted += wc_GenericPointsToConsiders_DownloadStringCompleted;

            // Make Asynch Call
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveGenericPointsToConsiderByLabId/?labId=" + LabId.ToString()));
        }

        /// <summary>
        /// AddPointToConsider: Method to call web service to add PointToConsider
        /// </summary>
        private void AddPointToConsider()
        {
            // Check if web service request has been initiated
            if(IsSaving)
            {
                // A click during a pending upload is dropped, not queued. Add must be pressed
                // again after the first save completes.
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
            }
            else
            {
                // Set Flag
                IsSaving = true;

                // Get Web Client
                WebClient wc = WebFactory.ReturnWebClient();

                // Add Event Handler
                wc.UploadStringCompleted += addPointToConsider_wc_uploadStringCompleted;

                // Upload
                wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addPointToConsider/"), JsonConvert.SerializeObject(PointToConsider));
            }
        }

        #endregion //Methods

        #region Events

        /// <summary>
        /// wc_GenericPointsToConsiders_DownloadStringCompleted: Handle download string completed for Generic Points from Server
        /// </summary>
        private void wc_GenericPointsToConsiders_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Set Web Client
            WebClient wc = (WebClient)sender;

            // Remove Event Handler
            wc.DownloadStringCompleted -= wc_GenericPointsToConsiders_DownloadStringCompleted;

            // Check for error
            if (e.Error == null)
            {
                // Set GenericPointsToConsider
                GenericPointsToConsider = JsonConvert.DeserializeObject<ObservableCollection<GenericPointToConsider>>(e.Result);
            }
            else
            {
                // Process Error
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            // Dispose of local web client
            wc.Dispose();
        }

        /// <summary>
        /// addPointToConsider_wc_uploadStringCompleted
        /// handler for Add PointToConsider completed
        /// </summary>
        private void addPointToConsider_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Save Flag
            IsSaving = false;

            // Set Web Client
            WebClient wc = (WebClient)sender;

            // Remove Event handler
            wc.UploadStringCompleted -= addPointToConsider_wc_uploadStringCompleted;

            // Check for error
            if (e.Error == null)
            {
                // Get New PointToConsider
                PointToConsider newPointToConsider = JsonConvert.DeserializeObject<PointToConsider>(e.Result);

                // Set Current
                PointToConsider = newPointToConsider;
            }
            else
            {
                // Process Error
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            // Dispose of local web client
            wc.Dispose();

            // Check if was succefsull
            if (e.Error == null && PointToConsider != null && !PointToConsider.HasErrors)
            {
                // Notify New PointToConsider was added
                if(PointToConsiderAdded != null)
                {
                    // Notify View
                    PointToConsiderAdded(this, EventArgs.Empty);
                }
            }
        }

        #endregion //Event Handlers

        #region Interface Event Implementation
    	
        /// <summary>
        /// PointToConsiderAdded Event Handler
        /// </summary>
        public event EventHandler PointToConsiderAdded;
    
        #endregion //Interface Event Implementation

        #region IDisposable
        /// <summary>
        /// Calls the MustOverride DoDispose
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            // Check if Disposeable object
            if (disposing)
            {
                // Dispose Commands
                AddCommand.Dispose();
            }
        }
        #endregion
    }
}
