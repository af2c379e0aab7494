using System;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// AddParticleTypeViewModel Class
    /// </summary>
    public class AddParticleTypeViewModel : ViewModelBase
    {
        #region Variables

        /// <summary>
        /// Created once in SetupCommands and disposed in DoDispose. The setter raises
        /// PropertyChanged on every assignment, even when the same command is assigned again.
        /// </summary>
        private RelayCommand _AddCommand;
        /// <summary>
        /// Starts as a blank ParticleType. After a successful add it is replaced by the copy the
        /// service returns, so bindings then show the saved values.
        /// </summary>
        private ParticleType _ParticleType;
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
        public AddParticleTypeViewModel()
        {
            // Setup Commands
            SetupCommands();

            // Create blank ParticleType
            ParticleType = new ParticleType();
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
            // Returns true in every state, so every Add reaches AddParticleType and IsSaving is
            // the only remaining guard.
            return true;
        }

        /// <summary>
        /// AddCommandExecute
        /// </summary>
        private void AddCommandExecute()
        {
            // Check if command can execute or not
            if (AddCommandCanExecute())
                AddParticleType();
            else
                MessageBox.Show("Please enter a Full name.");
        }

        /// <summary>
        /// ParticleType Property
        /// </summary>
        public ParticleType ParticleType
        {
            get
            {
                return _ParticleType;
            }
            set 
            { 
                // Static Equals compares by reference unless ParticleType overrides Equals. An
                // identical or equal value is neither stored nor announced.
                if(!Equals(value, ParticleType))
                {
                    _ParticleType = value;
                    RaisePropertyChanged(() => ParticleType);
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
                    // Raised only when the flag actually flips, so a view bound to IsSaving sees
                    // one change when an upload starts and one when it completes.
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        /// AddParticleType: Method to call web service to add ParticleType
        /// </summary>
        private void AddParticleType()
        {
            // Check if web service request has been initiated
            if(IsSaving)
            {
                // A click during a pending upload is dropped, not queued. The user must press Add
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
                wc.UploadStringCompleted += addParticleType_wc_uploadStringCompleted;

                // Upload
                wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addParticleType/"), JsonConvert.SerializeObject(ParticleType));
            }
        }

        #endregion //Methods

        #region Events

        /// <summary>
        /// addParticleType_wc_uploadStringCompleted
        /// handler for Add ParticleType completed
        /// </summary>
        private void addParticleType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Save Flag
            IsSaving = false;

            // Set Web Client
            WebClient wc = (WebClient)sender;

            // Remove Event handler
            wc.UploadStringCompleted -= addParticleType_wc_uploadStringCompleted;

            // Check for error
            if (e.Error == null)
            {
                // Get New ParticleType
                ParticleType newParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);

                // Set Current
                ParticleType = newParticleType;
            }
            else
            {
                // Process Error
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            // Dispose of local web client
            wc.Dispose();

            // Check if was succefsull
            if (e.Error == null && Equals(ParticleType.HasErrors, false))
            {
                // Notify New ParticleType was added
                if(ParticleTypeAdded != null)
                {
                    // Notify View
                    ParticleTypeAdded(this, EventArgs.Empty);
                }
            }
        }

        #endregion //Event Handlers

        #region Interface Event Implementation
    	
        /// <summary>
        /// ParticleTypeAdded Event Handler
        /// </summary>
        public event EventHandler ParticleTypeAdded;
    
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
