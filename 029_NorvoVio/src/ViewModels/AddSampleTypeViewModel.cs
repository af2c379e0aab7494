/*
 * Backs a form that adds one sample type. AddCommand checks that the name is not blank, then posts
 * SampleType as JSON to the lookup-maintenance service. The completion handler clears IsSaving,
 * replaces SampleType with the object the server returns, and raises SampleTypeAdded when the
 * current object reports no errors. IsSaving blocks a second post while one is pending.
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
    public class AddSampleTypeViewModel : RalreTra.ViewModels.ViewModelBase
    {

         #region Private Members

        RelayCommand _AddCommand;
        SampleType _sampleType;
        bool _IsSaving;

        #endregion

        #region Constructor

        public AddSampleTypeViewModel()
        {
            // Starts with an empty SampleType so the form has an object to bind its fields to.
            this.SampleType = new SampleType();
            this.SetupCommands();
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
            // Whitespace-only names count as empty, so "   " is rejected just like a null name.
            return (this.SampleType != null && !string.IsNullOrWhiteSpace(this.SampleType.SampleTypeName));
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddSampleType();
            }
            else
            {
                MessageBox.Show("Please enter a Sample Type name.");
            }
        }
        #endregion  

        #region Properties

        public SampleType SampleType
        {
            get { return _sampleType; }
            set
            {
                if (!Object.Equals(value, this.SampleType))
                {
                    _sampleType = value;
                    base.RaisePropertyChanged(() => SampleType);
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

        private void AddSampleType()
        {
            // A second click while a post is pending shows a message and sends nothing.
            if (this.IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addSampleType_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addSampleType/"), JsonConvert.SerializeObject(this.SampleType));
        }

        void addSampleType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // IsSaving is cleared first, so another save can start whether this one succeeded or
            // failed.
            this.IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addSampleType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<SampleType>(e.Result);
                this.SampleType = result;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

            // On success the server's copy has replaced SampleType, so this checks what was returned.
            if (this.SampleType != null && !this.SampleType.HasErrors && this.SampleTypeAdded != null)
            {
                // Fires only when there are subscribers and the checked object reports no errors.
                this.SampleTypeAdded(this, EventArgs.Empty);
            }
        }

        public event EventHandler SampleTypeAdded;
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
