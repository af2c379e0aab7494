/*
 * Loads a single disclaimer from a web API, lets it be edited, and posts it back as JSON. Each
 * download is parsed twice so that Disclaimer and OrigDisclaimer are separate objects. HasChanges
 * compares the two to decide whether an update is sent and whether closing should prompt. IsSaving
 * stays true for the length of an upload, so a second update or a close is refused meanwhile. An
 * update the server accepts without errors replaces both objects with its reply and raises
 * CloseView.
 */
using System;
using System.Windows;
using RalreTra.Controls;
using RalreTra.ViewModels;
using NorvoVio.Models;
using ObvoTia.Helpers;
using NorvoVio.Helpers;
using RalreTra.Shared;
using Newtonsoft.Json;
using System.Net;
namespace NorvoVio.ViewModels
{
    public class DisclaimerViewModel : ViewModelBase
    {


        #region Ctor

        public DisclaimerViewModel()
        {
            SetupCommands();
           
            LoadLookups();
        }
        #endregion


        private void SetupCommands()
        {
            // The command is built without a can-execute check; UpdateCommandExecute tests for
            // changes itself.
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
           
        }
        private bool _IsSaving;
        public bool IsSaving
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

         #region Close & Save

        private bool _closeSave;
        /// <summary>
        /// Returns true when the caller may close now, which is when there are no changes or the
        /// user chose No. It returns false while a save is running, when the user chose Yes (the
        /// upload's completion raises CloseView instead), and for any other prompt result.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
           
            _closeSave = true;
            if (!HasChanges())
            {
                return true;
            }
            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true,true);
            if (result == MessageBoxResult.No)
            {
                return true;
            }
            if (result == MessageBoxResult.Yes)
            {
                // Closing is left to the upload's completion, which raises CloseView only when the
                // server reports no errors.
                UpdateDisclaimer();
            }
            return false;
        }
        #endregion
      

        #region Has Changes

        // see if any data on the form has changed
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigDisclaimer, Disclaimer);
        }

        #endregion

        #region Update Command

        private RelayCommand _UpdateCommand;
        public RelayCommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand); 
            }
        }

        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        private void UpdateCommandExecute()
        {
            // An update is sent only when the edited disclaimer differs from the baseline;
            // otherwise the user is told nothing changed.
            if (UpdateCommandCanExecute() == true)
            {
                UpdateDisclaimer();

            }
            else
            {
                MessageBox.Show("Changes not detected. Click x to exit");
            }

        }


        #endregion

       
      
        
        #region Lookups
        private void LoadLookups()
        {
           
            LoadDisclaimer();
        }

        #region Load Disclaimer
        private void LoadDisclaimer()
        {
            // A new client is used for each request. The completion handler unsubscribes itself
            // and disposes the client.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += (Disclaimer_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/LookupMaintenance/returnDisclaimer/"));

        }
        private void Disclaimer_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= (Disclaimer_wc_DownloadStringCompleted);
            if (e.Error == null)
            {
                Disclaimer result = JsonConvert.DeserializeObject<Disclaimer>(e.Result);
                // Parsing the same JSON a second time gives a separate object, so edits to
                // Disclaimer leave the baseline untouched.
                OrigDisclaimer = JsonConvert.DeserializeObject<Disclaimer>(e.Result);
                Disclaimer = result;
            }
            else
            {
                // On a download error, both Disclaimer and the baseline keep their previous
                // values.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion Load Disclaimer
     
        #endregion Lookups
        #region Properties


        #region disclaimer
        private Disclaimer _Disclaimer;
        public Disclaimer Disclaimer
        {
            get { return _Disclaimer; }
            set
            {
                if (!object.Equals(value, Disclaimer))
                {
                    _Disclaimer = value;
                    RaisePropertyChanged(() => Disclaimer);

                }
            }
        }
    
        #endregion
        #region Original disclaimer
        private Disclaimer _origDisclaimer;
        public Disclaimer OrigDisclaimer
        {
            get { return _origDisclaimer; }
            set
            {
                if (!object.Equals(value, OrigDisclaimer))
                {
                    _origDisclaimer = value;
                    RaisePropertyChanged(() => OrigDisclaimer);

                }
            }
        }

        #endregion
        #endregion

        #region Update disclaimer
        private void UpdateDisclaimer()
        {
            // Refuses a second upload while one is pending. IsSaving is cleared only at the end of
            // the upload's completion handler.
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += (Disclaimer_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/LookupMaintenance/UpdateDisclaimer/"), JsonConvert.SerializeObject(Disclaimer));
        }
        private void Disclaimer_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= (Disclaimer_wc_uploadStringCompleted);
            if (e.Error == null)
            {
                // The server's reply replaces Disclaimer even when it reports errors, but the
                // baseline is refreshed only when HasErrors is false. A null reply sets Disclaimer
                // to null and changes nothing else.
                Disclaimer result = JsonConvert.DeserializeObject<Disclaimer>(e.Result);
                _closeSave = true;
                Disclaimer = result;
                if (result != null)
                {
                    if (result.HasErrors == false)
                    {
                        OrigDisclaimer = JsonConvert.DeserializeObject<Disclaimer>(e.Result);
                        MessageBox.Show("Disclaimer Updated");
                        if (_closeSave)
                        {
                            // Raised after every successful update, so a save started from the
                            // update command also closes the view.
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        _closeSave = false;

                    }

                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // Reset on every path, whatever the upload's outcome.
            _closeSave = false;
            wc.Dispose();
            // Cleared last, after the client is disposed, so a new update or close can go ahead
            // only once this upload has been fully handled.
            IsSaving = false;
        }
        #endregion

        public event EventHandler CloseView;

        protected override void DoDispose(bool disposing)
        {
            // Disposes the update command only on an explicit dispose.
            if (disposing)
            {
                if (UpdateCommand != null)
                {
                    UpdateCommand.Dispose();
                }
            }
        }
    }
}
