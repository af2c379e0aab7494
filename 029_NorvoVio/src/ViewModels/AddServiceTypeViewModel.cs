/*
 * Backs a form that adds one service type. The add command rejects a blank ServiceName, then posts
 * ServiceType as JSON to the lookup-maintenance service, with IsSaving preventing overlapping
 * posts. When the reply arrives, the server's copy replaces ServiceType. ServiceTypeAdded is
 * raised if the current object reports no errors.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Net;

namespace NorvoVio.ViewModels
{
    public class AddServiceTypeViewModel : RalreTra.ViewModels.ViewModelBase
    {

         #region Private Members

        RelayCommand _AddCommand;
        ServiceType _ServiceType;
        bool _IsSaving;

        #endregion

        #region Constructor

        public AddServiceTypeViewModel()
        {
            // The commands are created first, and then an empty ServiceType is assigned so the
            // form has something to bind to.
            this.SetupCommands();
            this.ServiceType = new ServiceType();
        }

        /// <summary>
        /// setup event handler commands
        /// </summary>
        private void SetupCommands()
        {
            this.AddCommand = new RelayCommand(AddCommandExecute);
        }

        #endregion

        #region Commands

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                base.RaisePropertyChanged(() => AddCommand);
            }
        }
        private bool AddCommandCanExecute()
        {
            // Whitespace-only names are treated as missing, so "  " is rejected.
            return (this.ServiceType != null && !string.IsNullOrWhiteSpace(this.ServiceType.ServiceName));
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddServiceType();
            }
            else
            {
                MessageBox.Show("Please enter a Service Type name.");
            }
        }
        #endregion  

        #region Properties

        public ServiceType ServiceType
        {
            get { return _ServiceType; }
            set
            {
                if (!Object.Equals(value, this.ServiceType))
                {
                    _ServiceType = value;
                    base.RaisePropertyChanged(() => ServiceType);
                }
            }
        }

        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value != this.IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }
        #endregion

        #region Web Service Methods

        private void AddServiceType()
        {
            // While a post is pending, further clicks only show a message.
            if (this.IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addServiceType_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addServiceType/"), JsonConvert.SerializeObject(this.ServiceType));
        }

        void addServiceType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // The flag is reset before the result is examined, so a failed save does not leave the
            // form locked.
            this.IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addServiceType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<ServiceType>(e.Result);
                this.ServiceType = result;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

            // On success the object checked here is the server's copy. After an error it is still
            // the form's own object.
            if (this.ServiceType != null && !this.ServiceType.HasErrors && this.ServiceTypeAdded != null)
            {
                this.ServiceTypeAdded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised at most once per completed save, and only when subscribers exist.
        /// </summary>
        public event EventHandler ServiceTypeAdded;
        #endregion

        #region IDisposable methods

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                this.AddCommand.Dispose();
            }
        }

        #endregion
    }
}
