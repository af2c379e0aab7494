/*
 * Edits a new subscription default for one subscription type and saves it. SubscriptionDefault
 * stays null until LoadNewSubscriptionDefault creates it together with a separate empty baseline;
 * while it is null, saving does nothing. HasChanges compares the baseline with the working copy,
 * and CloseSave uses that to close, prompt, or start a save. Saving stamps the type id, posts the
 * object as JSON, and on success replaces both copies with the server's result before raising
 * SubscriptionDefaultAdded.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Net;

namespace NorvoVio.ViewModels
{
    public class AddSubscriptionDefaultViewModel : RalreTra.ViewModels.ViewModelBase
    {

         #region Private Members

        /// <summary>
        /// Subscription type id from the constructor. It is written into the default just before
        /// each post.
        /// </summary>
        private int _subTypeId;

        RelayCommand _AddCommand;
        SubscriptionDefault _SubscriptionDefault;
        SubscriptionDefault _origSubscriptionDefault;
        private bool _closeSave;

        bool _IsSaving;

        #endregion

        /// <summary>
        /// Baseline for change checks. It is kept as a separate object from SubscriptionDefault so
        /// that edits to the working copy leave it unchanged.
        /// </summary>
        public SubscriptionDefault OrigSubscriptionDefault
        {
            get { return _origSubscriptionDefault; }
            set
            {
                if (!Object.Equals(value, this.OrigSubscriptionDefault))
                {
                    _origSubscriptionDefault = value;
                    base.RaisePropertyChanged(() => OrigSubscriptionDefault);
                }
            }
        }
        #region Constructor

        public AddSubscriptionDefaultViewModel(int subTypeId)
        {
            this._subTypeId = subTypeId;

            this.SetupCommands();
        }

        /// <summary>
        /// setup event handler commands
        /// </summary>
        private void SetupCommands()
        {
            this.AddCommand = new RelayCommand(AddCommandExecute);
        }
        /// <summary>
        /// Returns true when the caller may close now, either because nothing changed or because
        /// the user chose No and the edits are dropped. Returns false while a save is running,
        /// after Yes (the save has only been started), and for any other prompt answer.
        /// </summary>
        public bool CloseSave()
        {
            if (this.IsSaving)
            {
                return false;
            }
            this._closeSave = true;
            if (!this.HasChanges())
            {
                return true;
            }

            MessageBoxResult mbr = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (mbr == MessageBoxResult.No)
            {
                return true;
            }
            else if (mbr == MessageBoxResult.Yes)
            {
                this.AddSubscriptionDefault();
            }
            return false;
        }

        public bool HasChanges()
        {
            // Passes the baseline first and the working copy second to ChangeTrackingHelper.
            return ChangeTrackingHelper.HasChanges<SubscriptionDefault>(this.OrigSubscriptionDefault, this.SubscriptionDefault);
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
            return true;
        }
        private void AddCommandExecute()
        {
            AddSubscriptionDefault();
        }
        #endregion  

        #region Properties

        public SubscriptionDefault SubscriptionDefault
        {
            get { return _SubscriptionDefault; }
            set
            {
                if (!Object.Equals(value, this.SubscriptionDefault))
                {
                    _SubscriptionDefault = value;
                    base.RaisePropertyChanged(() => SubscriptionDefault);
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

        private void AddSubscriptionDefault()
        {
            if (this.IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            // Without a working copy there is nothing to post, so this returns silently and
            // IsSaving stays false.
            if(this.SubscriptionDefault == null){
                return;
            }
            this.IsSaving = true;
            // The type id is set on the object right before serialising, so the posted value
            // always matches the constructor argument.
            SubscriptionDefault.SubscriptionTypeID = _subTypeId;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(AddSubscriptionDefault_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/createSubscriptionTypeDefaults/"), JsonConvert.SerializeObject(this.SubscriptionDefault));
        }

        void AddSubscriptionDefault_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // IsSaving is cleared before anything else, so a failed post does not block the next
            // save or CloseSave.
            this.IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= AddSubscriptionDefault_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                // On success the server's copy replaces the working copy, and a separate copy of it
                // becomes the baseline for later change checks.
                this.SubscriptionDefault = result;
                this.OrigSubscriptionDefault = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
            this._closeSave = false;
            // After an error the working copy is kept and the event does not fire; otherwise its
            // own HasErrors decides whether the event fires.
            if (e.Error == null && this.SubscriptionDefault != null && !this.SubscriptionDefault.HasErrors && this.SubscriptionDefaultAdded != null)
            {
                this.SubscriptionDefaultAdded(this, EventArgs.Empty);
            }
        }

        public event EventHandler SubscriptionDefaultAdded;
        #endregion

        public void LoadNewSubscriptionDefault()
        {
            // Two distinct new objects are created, so editing the working copy does not also
            // change the baseline that HasChanges compares against.
            SubscriptionDefault = new SubscriptionDefault();
            OrigSubscriptionDefault = new SubscriptionDefault();
        }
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
