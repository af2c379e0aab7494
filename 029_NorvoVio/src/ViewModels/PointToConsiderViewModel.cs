/*
 * Edits one lab's "points to consider" lookup entries against a web API. Construction loads the
 * lab's list. Choosing a list entry fetches the full record into PointToConsider, plus a separate
 * deserialized copy into OrigPointToConsider, and HasChanges compares the two to detect edits.
 * Saves go through UpdatePointToConsider or AddPointToConsider. Both share the IsSaving flag, so a
 * second upload cannot start while one is outstanding, and their completion handlers refresh the
 * baseline copy, the list entry and the selection. CloseSave and the SelectedPointToConsider
 * setter prompt to save unsaved edits, and a pending selection or close request is carried across
 * the asynchronous save in newPointsToConsiderselection and _closeSave.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using NorvoVio.Models;
using RalreTra.ViewModels;
using System.Windows;
using ObvoTia.Helpers;

namespace NorvoVio.ViewModels
{
    public class PointToConsiderViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Lab whose entries are listed; it is sent as the labId query value and passed to the add
        /// window.
        /// </summary>
        int labId;
        /// <summary>
        /// Set while an add or update upload is outstanding; each save path shows a message and
        /// returns instead of starting a second upload.
        /// </summary>
        private bool _IsSaving;
        public event EventHandler CloseView;
        #endregion
        #region Constructors
        //constructor
        public PointToConsiderViewModel(int labId)
        {
            // labId must be stored before LoadLookups runs, because the list URL is built from it.
            this.labId = labId;
            SetupCommands();
            LoadLookups();
        }

        /// <summary>
        /// Commands are created with only an execute delegate; the update command checks for
        /// changes inside its execute method instead.
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }
        #endregion

        #region Commands

        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        #region AddCommand

        private RelayCommand _AddCommand;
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
        private void AddCommandExecute()
        {
            AddPointToConsider();
        }

        #endregion

        #region AddNewWindowCommand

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
            // ShowDialog blocks until the add window closes, so the list is reloaded only after
            // the dialog is done.
            var win = new TableMaintenanceWindows.AddPointToConsiderWindow(labId);
            win.ShowDialog();
            LoadTestSubmissionPointsToConsider();
        }


        #endregion


        #endregion
        #region Methods
        /// <summary>
        /// Marks an update started from CloseSave; the update handler raises CloseView on success
        /// while it is set, and clears it after every completion.
        /// </summary>
        private bool _closeSave = false;
        /// <summary>
        /// Returns true only when the view may close now. If a save is running, it shows a message
        /// and returns false. With no changes, or after No at the prompt, it returns true. After
        /// Yes it starts an add or an update and returns false, so closing waits for the update
        /// handler to raise CloseView. Any other prompt result returns false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + System.Environment.NewLine + "Please wait.");
                return false;
            }
            if (!HasChanges())
            {
                return true;
            }
            var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (result == MessageBoxResult.No)
            {
                return true;
            }
            else if (result == MessageBoxResult.Yes)
            {
                // An ID of zero or less means the record has not been stored yet, so it goes to
                // the add endpoint instead of update.
                if (PointToConsider.PointToConsiderID <= 0)
                {
                    AddPointToConsider();
                }
                else
                {
                    _closeSave = true;
                    UpdatePointToConsider();
                }
            }
            return false;
        }
        public bool HasChanges()
        {
            // Compares the edited record with the baseline from the last load or save; the two are
            // separate deserialized objects, so editing PointToConsider never alters the baseline.
            return ObvoTia.Helpers.ChangeTrackingHelper.HasChanges(OrigPointToConsider, PointToConsider);
        }
        #endregion

        #region Lookups

        #region UpdateCommand

        private RelayCommand _UpdateCommand;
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

        /// <summary>
        /// Shows a message instead of uploading when nothing differs from the baseline.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdatePointToConsider();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }
        #endregion
        private void LoadLookups()
        {
            LoadTestSubmissionPointsToConsider();
        }

        #region PointsToConsiders

        private ObservableCollection<PointToConsider> _TestSubmissionPointsToConsider;
        public ObservableCollection<PointToConsider> TestSubmissionPointsToConsider
        {
            get
            {
                return _TestSubmissionPointsToConsider;
            }
            set
            {
                if (!object.Equals(value, TestSubmissionPointsToConsider))
                {
                    _TestSubmissionPointsToConsider = value;
                    RaisePropertyChanged(() => TestSubmissionPointsToConsider);
                }
            }

        }
        /// <summary>
        /// Fetches the lab's list asynchronously; the handler replaces the whole collection with
        /// newly deserialized objects.
        /// </summary>
        private void LoadTestSubmissionPointsToConsider()
        {
            var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_PointsToConsiders_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/returnTestSubmissionPointsToConsider/?labId=" + labId));
        }
        private void wc_PointsToConsiders_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Each handler detaches itself and disposes its client, so every WebClient serves
            // exactly one request.
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_PointsToConsiders_DownloadStringCompleted;
            if (e.Error == null)
            {
                TestSubmissionPointsToConsider = JsonConvert.DeserializeObject<ObservableCollection<PointToConsider>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion

        #region LoadPointToConsider
        private void LoadPointToConsider()
        {
            // No-op when the selection is null, as it is while ReselectPointsToConsider runs and
            // before the saved entry is reselected after an update.
            if (SelectedPointToConsider == null) { return; }
            var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += PointsToConsiders_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/returnPointToConsider/?pointtoconsiderId=" + SelectedPointToConsider.PointToConsiderID));
        }
        private void PointsToConsiders_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= PointsToConsiders_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The response is deserialized twice to get two independent objects: one to edit
                // and one as the unchanged baseline that HasChanges compares against.
                var results = JsonConvert.DeserializeObject<PointToConsider>(e.Result);

                OrigPointToConsider = JsonConvert.DeserializeObject<PointToConsider>(e.Result);
                PointToConsider = results;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion

        #region PointToConsider
        public bool PointSelected
        {
            get
            {
                return SelectedPointToConsider != null;
            }
        }

        private PointToConsider _PointToConsider;
        public PointToConsider PointToConsider
        {
            get
            {
                return _PointToConsider;
            }
            set
            {
                // PointsToConsiderSelected is computed from this property, so its change is raised
                // here too.
                if (!object.Equals(value, PointToConsider))
                {
                    _PointToConsider = value;
                    RaisePropertyChanged(() => PointToConsider);
                    RaisePropertyChanged(() => PointsToConsiderSelected);
                }
            }
        }
        #endregion
        #region OrigPointToConsider
        private PointToConsider _origPointToConsider;
        public PointToConsider OrigPointToConsider
        {
            get
            {
                return _origPointToConsider;
            }
            set
            {
                if (!object.Equals(value, OrigPointToConsider))
                {
                    _origPointToConsider = value;
                    RaisePropertyChanged(() => OrigPointToConsider);
                }
            }
        }
        #endregion
        #region PointsToConsider Selected
        public bool PointsToConsiderSelected
        {
            get
            {
                return PointToConsider != null;
            }
        }
        #endregion
        #region SelectedPointToConsider

        /// <summary>
        /// Holds the entry the user tried to pick before answering Yes at the save prompt; the
        /// update handler applies it after a successful save.
        /// </summary>
        private PointToConsider newPointsToConsiderselection;
        private PointToConsider _selectedPointToConsider;
        public PointToConsider SelectedPointToConsider
        {
            get
            {
                return _selectedPointToConsider;
            }
            set
            {
                // The selection changes freely when nothing was selected or nothing was edited;
                // otherwise the user is prompted. No discards the edits and loads the new entry,
                // Yes saves first and defers the new selection, and Cancel restores the old
                // selection in bound controls.
                if (!object.Equals(value, SelectedPointToConsider))
                {
                    if (SelectedPointToConsider == null || !HasChanges())
                    {
                        _selectedPointToConsider = value;
                        RaisePropertyChanged(() => SelectedPointToConsider);
                        RaisePropertyChanged(() => PointSelected);
                        LoadPointToConsider();
                    }
                    else
                    {
                        var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (result == MessageBoxResult.No)
                        {
                            _selectedPointToConsider = value;
                            RaisePropertyChanged(() => SelectedPointToConsider);
                            LoadPointToConsider();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            newPointsToConsiderselection = value;
                            UpdatePointToConsider();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectPointsToConsider();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the field directly, bypassing the setter's prompt and load. It sets null and
        /// raises a change, then restores the previous entry after a 125 ms wait on a background
        /// thread and raises again, so a bound control that moved to a rejected entry is told to
        /// show the old one.
        /// </summary>
        private void ReselectPointsToConsider()
        {
            var currPointsToConsider = SelectedPointToConsider;
            _selectedPointToConsider = null;
            RaisePropertyChanged(() => SelectedPointToConsider);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += delegate { System.Threading.Thread.Sleep(125); };
            // BackgroundWorker raises RunWorkerCompleted through the synchronization context of
            // the thread that started it, such as the UI thread, so the restore runs there.
            bw.RunWorkerCompleted += delegate
            {
                _selectedPointToConsider = currPointsToConsider;
                RaisePropertyChanged(() => SelectedPointToConsider);
            };
            bw.RunWorkerAsync();
        }
        #endregion
        #region Save
        /// <summary>
        /// Uploads the whole edited record as JSON; the handler takes the reply as the saved
        /// record.
        /// </summary>
        private void UpdatePointToConsider()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + System.Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += PointsToConsider_wc_uploadStringCompleted;
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/updatePointToConsider/"), JsonConvert.SerializeObject(PointToConsider));
        }
        private void PointsToConsider_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before the reply is inspected, so a failed or rejected save leaves the view
            // free to save again.
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= PointsToConsider_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var results = JsonConvert.DeserializeObject<PointToConsider>(e.Result);
                // Assigned even when the reply reports errors, so the record returned by the
                // server is what the view shows.
                PointToConsider = results;
                if (results != null)
                {
                    // Only an error-free reply becomes the new baseline; with errors the old
                    // baseline stays and the previous selection is restored.
                    if (!results.HasErrors)
                    {
                        OrigPointToConsider = JsonConvert.DeserializeObject<PointToConsider>(e.Result);
                        MessageBox.Show("PointToConsider Updated");
                        // The saved item's list entry is replaced with a fresh copy of the saved
                        // item. The entry is found by ID: after a list reload the selection is no
                        // longer an item of the list. An item added here is not in the list yet,
                        // so its copy goes at the end.
                        var first = TestSubmissionPointsToConsider.IndexOf(TestSubmissionPointsToConsider.FirstOrDefault(v => v.PointToConsiderID == results.PointToConsiderID));
                        // With three entries and no ID match, FirstOrDefault gives null and
                        // IndexOf returns -1, so first becomes 3 and the copy is appended.
                        if (first >= 0)
                            TestSubmissionPointsToConsider.RemoveAt(first);
                        else
                            first = TestSubmissionPointsToConsider.Count;
                        var summ = JsonConvert.DeserializeObject<PointToConsider>(e.Result);
                        TestSubmissionPointsToConsider.Insert(first, summ);

                        // A selection requested through the Yes prompt is applied only after the
                        // save succeeds, in place of the reselect of the saved item, so only one
                        // load runs.
                        if (newPointsToConsiderselection != null)
                        {
                            SelectedPointToConsider = newPointsToConsiderselection;
                            newPointsToConsiderselection = null;
                        }
                        else
                        {
                            // Clearing first makes the next assignment a change, so the setter
                            // runs and reloads the saved entry.
                            SelectedPointToConsider = null;
                            SelectedPointToConsider = summ;
                        }
                        if (_closeSave)
                        {
                            // Reached only after an error-free update that CloseSave started.
                            CloseView(this, EventArgs.Empty);
                        }

                    }
                    else
                    {
                        ReselectPointsToConsider();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectPointsToConsider();
            }
            // Cleared after every completion, so a failed or rejected save started from CloseSave
            // cannot close the view on a later save.
            _closeSave = false;
            wc.Dispose();
        }
        #endregion
        #endregion
        #region Add

        /// <summary>
        /// Posts the record to the add endpoint; the handler takes the reply as both the current
        /// record and the baseline, so the ID in the reply decides whether CloseSave uses add or
        /// update next time.
        /// </summary>
        private void AddPointToConsider()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + System.Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addPointsToConsider_wc_uploadStringCompleted;
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/addPointToConsider/"), JsonConvert.SerializeObject(PointToConsider));
        }

        /// <summary>
        /// Unlike the update handler, this one leaves the list and the selection unchanged, and
        /// clears IsSaving only after the reply is handled.
        /// </summary>
        private void addPointsToConsider_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= addPointsToConsider_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var results = JsonConvert.DeserializeObject<PointToConsider>(e.Result);
                PointToConsider = results;
                OrigPointToConsider = JsonConvert.DeserializeObject<PointToConsider>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            IsSaving = false;
            wc.Dispose();
        }
        #endregion
        /// <summary>
        /// Disposes the three commands only on explicit disposal; the null-conditional calls skip
        /// any command that was never created.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand?.Dispose();
                AddCommand?.Dispose();
                AddNewWindowCommand?.Dispose();
            }
        }

    }
}
