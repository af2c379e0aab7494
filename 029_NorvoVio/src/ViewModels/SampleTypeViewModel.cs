/*
 * Backs a WPF screen for maintaining sample types. It fetches the list, and then a chosen item,
 * from a web API, creating a new WebClient for each request. It keeps the edited item next to an
 * original copy that is deserialized separately, and it posts updates or additions back to the
 * API. HasChanges compares those two objects, and its answer decides what happens when the user
 * switches selection, closes the view or runs the update command. Each completion handler
 * unsubscribes itself, applies the JSON result or passes the error to WebErrorHelper, and then
 * disposes its client. IsSaving blocks a second upload while one is pending, and _closeSave and
 * newSampleTypeselection record what to do once an update finishes.
 */
using System;
using RalreTra.ViewModels;
using NorvoVio.Models;
using System.Net;
using Newtonsoft.Json;
using System.Windows;
using System.ComponentModel;
using System.Linq;
using ObvoTia.Helpers;
using RalreTra.Ebus;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class SampleTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// Set to true when an upload starts and back to false first thing in its completion
        /// handler; each save path checks it and refuses to start a second upload while it is true.
        /// </summary>
        private bool _IsSaving = false;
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


        #region Commands
        RelayCommand _AddCommand;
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
        /// Returns true only when a name has been entered; a null or empty name returns false.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            if (!string.IsNullOrEmpty(SampleTypeName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void AddCommandExecute()
        {
            // The add sends a new sample type of the name entered.
            SampleType = new SampleType { SampleTypeName = SampleTypeName };
            // AddSampleType serializes the SampleType property, so that property has to be
            // replaced first; if a save is already running, the add is dropped with a message.
            AddSampleType();
        }

        private RelayCommand _AddNewWindowCommand;
        public RelayCommand AddNewWindowCommand
        {
            get
            {
                return _AddNewWindowCommand;
            }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }
        private void AddNewWindowCommandExecute()
        {
            TableMaintenanceWindows.AddSampleTypeWindow win = new TableMaintenanceWindows.AddSampleTypeWindow();
            // ShowDialog blocks until the add window closes, so the reload below runs only
            // afterwards and picks up anything added there.
            win.ShowDialog();
            LoadSampleTypes();
        }

        /// <summary>
        /// Marks that the current save was started from CloseSave, so a successful update raises
        /// CloseView; it is cleared when the prompt is dismissed and at the end of the update
        /// handler.
        /// </summary>
        private bool _closeSave = false;
        /// <summary>
        /// Returns true when the view may close at once, because nothing is unsaved or the user
        /// chose No. Returns false while a save is running, after starting a save, or when the
        /// prompt is dismissed any other way. After a save is started, the close happens through
        /// CloseView once the update succeeds.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            _closeSave = true;
            if (HasChanges())
            {
                var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    // An ID of zero or less means the item has not been stored yet, so it is added
                    // rather than updated.
                    if (SampleType.SampleTypeID <= 0)
                    {
                        AddSampleType();
                    }
                    else
                    {
                        UpdateSampleType();

                    }
                }
                else
                {
                    // Any answer other than Yes or No keeps the view open and stops a later save
                    // from closing it.
                    _closeSave = false;
                }

                return false;
            }
            return true;
        }


        public bool HasChanges()
        {
            // Compares the edited object with the original copy; because the two are deserialized
            // separately, edits made to SampleType do not reach OrigSampleType.
            return ObvoTia.Helpers.ChangeTrackingHelper.HasChanges(OrigSampleType, SampleType);
        }

        RelayCommand _UpdateCommand;
        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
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
            // Checks for changes here, so invoking the command when nothing has been edited only
            // shows a message.
            if (UpdateCommandCanExecute())
            {
                UpdateSampleType();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }


        #endregion


        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }


        public SampleTypeViewModel()
        {
            // The constructor returns before the list download finishes, so SampleTypes stays null
            // until the completion handler runs.
            SetupCommands();
            LoadLookups();
        }

        SampleTypeCollection _sampleTypes;
        SampleType _sampleType;
        SampleType _origSampleType;
        /// <summary>
        /// Holds the item the user picked while unsaved changes were being saved from the selection
        /// prompt; the update handler switches to it and then clears it.
        /// </summary>
        SampleType newSampleTypeselection;

        #region Data Actions

        private void LoadLookups()
        {
            LoadSampleTypes();
        }

        private void LoadSampleTypes()
        {
            // At construction both SampleType and OrigSampleType are null, so this assignment
            // changes nothing there; once an original exists, it is left untouched.
            if (OrigSampleType == null)
                OrigSampleType = SampleType;
            var client = RalreTra.Shared.WebFactory.ReturnWebClient();
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_SampleTypes_DownloadStringCompleted);
            // The call returns at once, and the handler assigns SampleTypes when the download
            // finishes.
            client.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/SampleTypes/"));
        }

        private void wc_SampleTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {

            var sourceClient = (WebClient)sender;

            // The handler is detached before the client is disposed, since each request gets its
            // own client.
            sourceClient.DownloadStringCompleted -= wc_SampleTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                SampleTypes = JsonConvert.DeserializeObject<SampleTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            sourceClient.Dispose();
        }

        private void LoadSampleType()
        {
            // No request is made when the selection is cleared, as ReselectSampleType does, so
            // SampleType keeps its last value.
            if (SelectedSampleType == null)
            {
                return;
            }
            var client = RalreTra.Shared.WebFactory.ReturnWebClient();
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(SampleTypes_wc_DownloadStringCompleted);
            // For an ID of 7, the query ends with SampleTypeID=7.
            client.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/SampleType/?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString()));
        }


        private void SampleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {

            var sourceClient = (WebClient)sender;

            sourceClient.DownloadStringCompleted -= SampleTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var material = JsonConvert.DeserializeObject<SampleType>(e.Result);
                // Deserializing the same text a second time gives an independent original, so
                // HasChanges starts out false and becomes true only after the user edits
                // SampleType.
                OrigSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);
                SampleType = material;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            sourceClient.Dispose();
        }
        #endregion

        #region Data Properties
        public SampleTypeCollection SampleTypes
        {
            get
            {
                return _sampleTypes;
            }
            set
            {
                if (!Equals(value, SampleTypes))
                {
                    _sampleTypes = value;
                    RaisePropertyChanged(() => SampleTypes);
                }
            }
        }

        public SampleType SampleType
        {
            get { return _sampleType; }
            set
            {
                if (!Equals(value, SampleType))
                {
                    _sampleType = value;
                    RaisePropertyChanged(() => SampleType);
                    // SampleTypeSelected is derived from SampleType, so it is announced along with
                    // it.
                    RaisePropertyChanged(() => SampleTypeSelected);
                }
            }
        }

        public SampleType OrigSampleType
        {
            get { return _origSampleType; }
            set
            {
                if (!Equals(value, OrigSampleType))
                {
                    _origSampleType = value;
                    RaisePropertyChanged(() => OrigSampleType);
                }
            }
        }


        public bool SampleTypeSelected
        {
            get
            {
                return SampleType != null;
            }
        }

        private SampleType _selectedSampleType;
        public SampleType SelectedSampleType
        {
            get
            {
                return _selectedSampleType;
            }
            set
            {
                if (!Equals(value, SelectedSampleType))
                {
                    // With no previous selection or no pending edits, the switch happens straight
                    // away and the chosen item is fetched.
                    if (SelectedSampleType == null || !HasChanges())
                    {
                        _selectedSampleType = value;
                        RaisePropertyChanged(() => SelectedSampleType);
                        LoadSampleType();
                    }
                    else if (HasChanges())
                    {
                        var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (result == MessageBoxResult.No)
                        {
                            _selectedSampleType = value;
                            RaisePropertyChanged(() => SelectedSampleType);
                            LoadSampleType();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // The new choice is held back until the update completes; the backing
                            // field is not changed yet, so the selection still holds the old item.
                            newSampleTypeselection = value;
                            UpdateSampleType();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            // On Cancel, the stored selection never changed, and the reselect
                            // forces the bound control back to it.
                            ReselectSampleType();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection and restores it after a wait of about 125 ms on a background
        /// worker. Setting the backing field directly skips the setter, so no prompt or reload
        /// happens. Raising a change to null and then back makes a bound list show the old item
        /// again, even if it had already moved to the new one. RunWorkerCompleted runs on the
        /// starting thread when that thread has a synchronization context, as the WPF UI thread
        /// does.
        /// </summary>
        private void ReselectSampleType()
        {
            var currSampleType = SelectedSampleType;
            _selectedSampleType = null;
            RaisePropertyChanged(() => SelectedSampleType);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                System.Threading.Thread.Sleep(125);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                _selectedSampleType = currSampleType;
                RaisePropertyChanged(() => SelectedSampleType);
            };
            worker.RunWorkerAsync();
        }

        string _SampleTypeName;
        public string SampleTypeName
        {
            get
            {
                return _SampleTypeName;
            }
            set
            {
                if (!Equals(value, SampleTypeName))
                {
                    _SampleTypeName = value;
                    RaisePropertyChanged(() => SampleTypeName);
                }
            }
        }

        #endregion

        private void UpdateSampleType()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the request starts, so a second save attempt in the meantime is refused.
            IsSaving = true;

            var client = RalreTra.Shared.WebFactory.ReturnWebClient();

            client.UploadStringCompleted += new UploadStringCompletedEventHandler(SampleType_wc_uploadStringCompleted);
            // The body is the JSON of SampleType, and the server's reply is read back as the saved
            // object.
            client.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/updateSampleType/"), JsonConvert.SerializeObject(SampleType));
        }

        private void SampleType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before the result is examined, so a later save is allowed whatever the
            // outcome.
            IsSaving = false;

            var sourceClient = (WebClient)sender;

            sourceClient.UploadStringCompleted -= SampleType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var rSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);

                // The server's copy replaces the edited one even when it reports errors, so the
                // form shows what came back.
                SampleType = rSampleType;
                if (SampleType != null)
                {
                    if (!SampleType.HasErrors)
                    {
                        // Only an error-free result becomes the new original, which makes
                        // HasChanges false again.
                        OrigSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);
                        // We need to deal with the updates occurring. 
                        // Lets remove this sample type and add the returned one. 
                        var index = SampleTypes.IndexOf(SampleTypes.FirstOrDefault(s => s.SampleTypeID == rSampleType.SampleTypeID));
                        // Replaces the list entry, found by its ID, at the same position so the list
                        // order is kept; an entry that is missing is added at the end.
                        if (index >= 0)
                            SampleTypes.RemoveAt(index);
                        else
                            index = SampleTypes.Count;
                        // A third deserialization gives the list its own instance, separate from
                        // SampleType and OrigSampleType.
                        var newSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);
                        SampleTypes.Insert(index, newSampleType);
                        // Since HasChanges is now false, the setter takes its first branch and
                        // fetches the item again; if a selection was held back by the prompt, the
                        // next step switches to it in the same way.
                        SelectedSampleType = newSampleType;

                        if (newSampleTypeselection != null)
                        {
                            SelectedSampleType = newSampleTypeselection;
                            newSampleTypeselection = null;
                        }


                        if (_closeSave)
                        {
                            // Raised before the confirmation message, and only for an update
                            // started from CloseSave.
                            CloseView(this, EventArgs.Empty);

                        }
                        MessageBox.Show("Sample Type Updated");
                    }
                    else
                    {
                        // Lets reselect the sampleType again.
                        ReselectSampleType();
                        // A rejected save keeps the view open, even when the save came from
                        // CloseSave.
                        _closeSave = false;
                    }
                }
            }
            else if (e.Error != null)
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // After a failed request, the selection is forced back to the stored item, as on
                // Cancel.
                ReselectSampleType();
            }
            // Reset on every outcome so a later ordinary save does not close the view or apply a
            // stale selection.
            _closeSave = false;
            newSampleTypeselection = null;
            sourceClient.Dispose();
        }

        public event EventHandler CloseView;

        private void AddSampleType()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            var client = RalreTra.Shared.WebFactory.ReturnWebClient();

            client.UploadStringCompleted += new UploadStringCompletedEventHandler(addSampleType_wc_uploadStringCompleted);
            client.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/addSampleType/"), JsonConvert.SerializeObject(SampleType));
        }

        private void addSampleType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // As in the update handler, the flag is cleared first, so another save can start
            // whatever the result.
            IsSaving = false;

            var sourceClient = (WebClient)sender;

            sourceClient.UploadStringCompleted -= addSampleType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var mSampleType = JsonConvert.DeserializeObject<SampleType>(e.Result);

            }
            else if (e.Error != null)
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            sourceClient.Dispose();
        }


        protected override void DoDispose(bool disposing)
        {
            // Command cleanup runs only when disposing is true.
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddNewWindowCommand.Dispose();
                
            }
        }
    }
}
