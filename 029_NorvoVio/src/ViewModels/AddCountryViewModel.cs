/*
 * Edits a new country, posts it to the lookup maintenance add-country endpoint and tracks whether
 * it differs from a saved baseline. LoadNewCountry must be called to get started, because the
 * constructor leaves both Country and OrigCountry null. HasChanges compares the two through
 * ChangeTrackingHelper, and CloseSave uses that result to decide whether the screen may close or
 * the user should be asked to save. Saving from the command or from the prompt goes through
 * AddCountry, which starts one asynchronous upload guarded by IsSaving. The completion handler
 * resets the baseline from the server's reply and raises CountryAdded on success.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AddCountryViewModel : ViewModelBase
    {
        /// <summary>
        /// Set when a close is attempted and cleared once an upload completes.
        /// </summary>
        private bool _closeSave = false;

        /// <summary>
        /// AddCommand RelayCommand
        /// </summary>
        private RelayCommand _AddCommand;

        /// <summary>
        /// The country being edited and bound to the screen.
        /// </summary>
        private Country _Country;
        /// <summary>
        /// Baseline copy that HasChanges compares the edited country against.
        /// </summary>
        private Country _origCountry;

        private Boolean _IsSaving;

        public AddCountryViewModel()
        {
            SetupCommands();
        }

        private void SetupCommands()
        {
            this.AddCommand = new RelayCommand(AddCommandExecute);
        }

        /// <summary>
        /// Returns true when the screen may close now. While saving it returns false. With no
        /// changes it returns true. Answering No returns true and discards the edits. Answering Yes
        /// starts a save and returns false, so the screen stays open while the upload runs. Any
        /// other dialog result also returns false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving) return false;

            _closeSave = true;

            if (HasChanges())
            {
                MessageBoxResult msgResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?");
                switch (msgResult)
                {
                    case MessageBoxResult.No:
                        return true;
                    case MessageBoxResult.Yes:
                        AddCountry();
                        return false;
                }
                return false;
            }
            return true;
        }

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges<Country>(OrigCountry, Country);
        }

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        private Boolean AddCommandCanExecute()
        {
            // Only a non-null country is required; its field values are not checked here.
            return (Country != null);
        }

        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddCountry();
            }
            else
            {
                // Reached only when Country is null, for example before LoadNewCountry has been
                // called.
                ShowMessage("Please enter an Country name.");
            }
        }

        public Country Country
        {
            get
            {
                return _Country;
            }
            set
            {
                if (!Object.Equals(value, Country))
                {
                    _Country = value;
                    RaisePropertyChanged(() => Country);
                }
            }
        }

        public Country OrigCountry
        {
            get
            {
                return _origCountry;
            }
            set
            {
                if (!Object.Equals(value, OrigCountry))
                {
                    _origCountry = value;
                    RaisePropertyChanged(() => OrigCountry);
                }
            }
        }

        public Boolean IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        #region Private Methods
        private void AddCountry()
        {
            // Guards against a second upload while one is pending, whether it came from the
            // command or from CloseSave.
            if (IsSaving) ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");

            else
            {
                // A null country returns without setting IsSaving, so nothing stays locked.
                if (Country == null)
                    return;
                IsSaving = true;

                WebClient wc = WebFactory.ReturnWebClient();
                wc.UploadStringCompleted += AddCountry_wc_uploadStringCompleted;
                wc.UploadStringAsync(
                    WebFactory.BuildUri("api/lookupmaintenance/addCountry/"),
                    JsonConvert.SerializeObject(Country));
            }
        }

        private void AddCountry_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so a later save is possible after either success or failure.
            IsSaving = false;

            // The handler is detached and the client disposed after the reply has been read.
            WebClient client = (WebClient)sender;
            client.UploadStringCompleted -= AddCountry_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                Country country = JsonConvert.DeserializeObject<Country>(e.Result);
                // The server's returned country replaces the edited one, and a separate copy of it
                // becomes the baseline that later change checks compare against.
                Country = country;
                OrigCountry = JsonConvert.DeserializeObject<Country>(e.Result);
            }
            else
            {
                // On failure Country and OrigCountry keep their values, so HasChanges still
                // reports the unsaved edits.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            client.Dispose();

            // Reset after every completed upload, successful or not.
            _closeSave = false;

            // CountryAdded is raised only for an error-free reply whose country is non-null and
            // has HasErrors false.
            if (e.Error == null && this.Country != null && !this.Country.HasErrors && CountryAdded != null)
                CountryAdded(this, EventArgs.Empty);
        }

        public event EventHandler CountryAdded;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }
        #endregion

        /// <summary>
        /// Two separate empty instances are created, so the edit target and the baseline never
        /// share one object and HasChanges starts out comparing equal values.
        /// </summary>
        public void LoadNewCountry()
        {
            this.Country = new Country();
            this.OrigCountry = new Country();
        }

        #region Dispose
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // The command created in SetupCommands is disposed with the view model.
                this.AddCommand.Dispose();
            }
        }
        #endregion
    }
}
