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
    /// AddPropertyViewModel Class
    /// </summary>
    public class AddPropertyViewModel : ViewModelBase
    {
        #region Variables

        private RelayCommand _AddCommand;
        /// <summary>
        /// The model type and this property are both named Property. Inside this class the name
        /// means the property, except where a type is expected.
        /// </summary>
        private Property _Property;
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
        public AddPropertyViewModel(int clientId)
        {
            // Setup Commands
            SetupCommands();

            // Create blank Property
            Property = new Property();
            // The client id from the constructor is stamped on the blank record and posted with it
            // to api/client/addClientProperty.
            Property.ClientID = clientId;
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
        /// AddCommandExecute
        /// </summary>
        private void AddCommandExecute()
        {
            // Add Property
            AddProperty();
        }

        /// <summary>
        /// Property Property
        /// </summary>
        public Property Property
        {
            get
            {
                return _Property;
            }
            set 
            { 
                // Static Equals compares by reference unless Property overrides Equals. An
                // identical or equal value is neither stored nor announced.
                if(!Equals(value, Property))
                {
                    _Property = value;
                    RaisePropertyChanged(() => Property);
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
                    // Raised only when the flag flips, once when an upload starts and once when it
                    // completes.
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        /// AddProperty: Method to call web service to add Property
        /// </summary>
        private void AddProperty()
        {
            // Check if web service request has been initiated
            if(IsSaving)
            {
                // IsSaving is the only guard here, because AddCommandExecute does no field check
                // and any record is posted as it stands. A click during a pending upload is
                // dropped, not queued.
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
            }
            else
            {
                // Set Flag
                IsSaving = true;

                // Get Web Client
                WebClient wc = WebFactory.ReturnWebClient();

                // Add Event Handler
                wc.UploadStringCompleted += addProperty_wc_uploadStringCompleted;

                // Upload
                wc.UploadStringAsync(WebFactory.BuildUri("api/client/addClientProperty/"), JsonConvert.SerializeObject(Property));
            }
        }

        #endregion //Methods

        #region Events

        /// <summary>
        /// addProperty_wc_uploadStringCompleted
        /// handler for Add Property completed
        /// </summary>
        private void addProperty_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Save Flag
            IsSaving = false;

            // Set Web Client
            WebClient wc = (WebClient)sender;

            // Remove Event handler
            wc.UploadStringCompleted -= addProperty_wc_uploadStringCompleted;

            // Check for error
            if (e.Error == null)
            {
                // Get New Property
                Property newProperty = JsonConvert.DeserializeObject<Property>(e.Result);

                // Set Current
                Property = newProperty;
            }
            else
            {
                // Process Error
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            // Dispose of local web client
            wc.Dispose();

            // Check if was succefsull
            if (e.Error == null && Property != null && Equals(Property.HasErrors, false))
            {
                // Notify New Property was added
                if(PropertyAdded != null)
                {
                    // Notify View
                    PropertyAdded(this, EventArgs.Empty);
                }
            }
        }

        #endregion //Event Handlers

        #region Interface Event Implementation
    	
        /// <summary>
        /// PropertyAdded Event Handler
        /// </summary>
        public event EventHandler PropertyAdded;
    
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
