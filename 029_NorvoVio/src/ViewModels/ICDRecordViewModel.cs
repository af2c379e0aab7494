/*
 * A maintenance screen for ICD records. It loads the record list from a web API without blocking
 * and filters it by search text through the WPF default collection view. It tracks edits by
 * comparing a working copy of the selected record with a separately deserialized original. Picking
 * a row fetches that record and its logs. When there are unsaved edits, the pick is held until the
 * user answers the save prompt, and the save callback applies it. Every request uses its own
 * WebClient, whose completion handler unsubscribes and disposes it. The fields _closeSave,
 * newICDRecordSelection and IsSaving carry state from a prompt to the save callback that finishes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using RalreTra.ViewModels;
using RalreTra.Controls;
using ObvoTia.Helpers;
using RalreTra.Shared;
using NorvoVio.Models;
using Newtonsoft.Json;
using ImageCaptureModule.Views.DeviceSetup;
using NorvoVio.Helpers;
using System.Data.SqlClient;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Holds the loaded list, the row picked in it, and two copies of that row's full record: the
    /// one being edited and the one last loaded or saved.
    /// </summary>
    public class ICDRecordViewModel : ViewModelBase
    {
        #region private fields

        /// <summary>
        /// Read by CloseSave and UpdateICDRecord to refuse a second save, and set back to false at
        /// the end of the update callback.
        /// </summary>
        private bool _IsSaving;
        private string _searchText;

        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Set by CloseSave before any save starts, so the add and update callbacks know to raise
        /// CloseView on success. Each callback resets it to false on every path.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;
        private RelayCommand _AquireCommand;
        private ICDRecordCollection _ICDRecords;
        private ICDRecord _ICDRecord;
        private IEnumerable<MicroiLogsView> _MicroiLogs;
        /// <summary>
        /// Deserialized separately from the same JSON as _ICDRecord, so edits to the working copy
        /// never reach it. HasChanges compares the two.
        /// </summary>
        private ICDRecord _origICDRecord;
        /// <summary>
        /// A pick held back while a save runs. The update callback selects it, or the saved record
        /// if it is null, and then clears it.
        /// </summary>
        private ICDRecord newICDRecordSelection;
        private ICDRecord _selectedICDRecord;
        private string _AnimalName;
        #endregion



        #region construction
        /// <summary>
        /// The list load is asynchronous, so ICDRecords stays null until the download completes.
        /// Everything that reads it has to allow for that.
        /// </summary>
        public ICDRecordViewModel()
        {
            SetupCommands();
            LoadLookups();

            
        }
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AquireCommand = new RelayCommand(AquireCommandExecute);
            SetupCommand(() => MicroIOverrideCommand, MicroIOverrideCommandExecute); 
            SetupCommand(() => MicroILogsCommand, MicroILogsCommandExecute); 
            

        }


        #region MicroILogsCommand
        public RelayCommand MicroILogsCommand
        { get; set; }

        private void MicroILogsCommandExecute()
        {
            
            if (SelectedICDRecord == null)
            {
                MessageHelper.ShowMessage("Please select a MICRO-I record to view logs for");
                return;
            }
            RalreTra.Controls.LogViewerWindow win = new LogViewerWindow();
            
            // Only the serial is filled in here. The {0} and {1} placeholders for page number and
            // page size stay in the string for the log window.
            win.LoadLogs(@"/api/Sample/ReturnMicroICaptureLogs/?meldatroSerial=" + SelectedICDRecord.MeldatroSerial + @"&pageNumber={0}&pageSize={1}");
            
            win.Show();

        }
        #endregion MicroILogsCommand

        #endregion construction

        #region public properties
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

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // string.Equals with two arguments accepts nulls. Each change reassigns the
                // filter, and that refreshes the view at once.
                if (!string.Equals(value, SearchText))
                {
                    _searchText = value;
                    RaisePropertyChanged(() => SearchText);
                    FilterRecords();
                }
            }
        }

        public RelayCommand AddNewWindowCommand
        {
            get { return _AddNewWindowCommand; }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        /// <summary>
        /// The dialog is modal, so the list is reloaded only after it closes, whatever the user did
        /// in it.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            NorvoVio.TableMaintenanceWindows.AddICDRecordWindow win = new NorvoVio.TableMaintenanceWindows.AddICDRecordWindow();

            win.ShowDialog();

            LoadICDRecords();
        }

        /// <summary>
        /// Returns true when the view may close straight away. With no edits, or when the user
        /// answers No, it returns true. Yes starts a save and returns false, and the save callback
        /// raises CloseView once the save succeeds. Any other answer clears _closeSave and returns
        /// false.
        /// </summary>
        public bool CloseSave()
        {
            
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            // Set before the prompt so that a save started below finds it when its callback runs.
            _closeSave = true;
            if (!HasChanges())
            {
                return true;
            }
            
            MessageBoxResult res = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (res == MessageBoxResult.No)
            {
                return true;
            }
            if (res == MessageBoxResult.Yes)
            {
                // An id of zero or less means the server has not stored the record yet, so it goes
                // to the add endpoint. Any other id goes to update.
                if (ICDRecord.ICDRecordId <= 0)
                {
                    AddICDRecord();
                }
                else
                {
                    UpdateICDRecord();
                }
                // The save has only started at this point. Closing happens later through
                // CloseView, so the view must not close now.
                return false;
            }
            
            _closeSave = false;
            return false;
        }

        public bool HasChanges()
        {
            return ObvoTia.Helpers.ChangeTrackingHelper.HasChanges(OrigICDRecord, ICDRecord);
        }

        #region MicroIOverrideCommand
        public RelayCommand MicroIOverrideCommand
        { get; set; }

        private void MicroIOverrideCommandExecute()
        {
            if (SelectedICDRecord == null)
            {
                MessageHelper.ShowMessage("Please select a MICRO-I record to add overrides for");
                return;
            }
            NorvoVio.TableMaintenanceWindows.MicroIOverrideWindow win = new NorvoVio.TableMaintenanceWindows.MicroIOverrideWindow();
            // The serial is passed in before the modal dialog opens, so its parameters can be
            // loaded by then.
            win.LoadOverrideParams(SelectedICDRecord.MeldatroSerial);
            win.ShowDialog();

        }
        #endregion MicroIOverrideCommand

        #region UpdateCommand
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

        /// <summary>
        /// SetupCommands passes only an execute delegate, so the change check runs here and tells
        /// the user when nothing differs.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateICDRecord();
            }
            else { ShowMessage("Changes not detected."); }

        }
        #endregion UpdateCommand



        #region AquireCommand
        public RelayCommand AquireCommand
        {
            get { return _AquireCommand; }

            set
            {
                _AquireCommand = value;

                RaisePropertyChanged(() => AquireCommand);
            }
        }

        private bool AquireCommandCanExecute()
        {
            return true;
        }

        private void AquireCommandExecute()
        {
            if (AquireCommandCanExecute())
            {
                // The device setup dialog is modal. The list reloads after it closes because
                // devices may have been added there.
                DeviceSetupWindow win = new DeviceSetupWindow();
                win.ShowDialog();
                LoadICDRecords();
            }
        }
        #endregion AquireCommand

        #region private methods
        private void LoadLookups()
        {
            LoadICDRecords();
        }

        private void LoadICDRecords()
        {
            // The handler is attached before the request starts. When the download is started on
            // the UI thread, WebClient raises DownloadStringCompleted on that thread, so the
            // callback can set bound properties directly.
            WebClient wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_ICDRecords_DownloadStringCompleted);

            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/ICD/ICDRecords/"));
        }

        private void wc_ICDRecords_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Unsubscribing with a new delegate instance works because delegates compare equal
            // when they share a target and a method.
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_ICDRecords_DownloadStringCompleted);
            if (e.Error == null)
            {
                // Going through the setter reapplies the filter to the default view of the new
                // collection.
                ICDRecords = JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #region FilterRecords
        /// <summary>
        /// GetDefaultView returns a view per collection instance. The filter therefore has to be
        /// assigned again whenever ICDRecords is replaced. Assigning it also refreshes the view, so
        /// each search keystroke re-filters. Overridable because it names a WPF type.
        /// </summary>
        protected virtual void FilterRecords()
        {
            if (ICDRecords != null)
            {
                System.Windows.Data.CollectionViewSource.GetDefaultView(ICDRecords).Filter = Filter;
            }
        }

        /// <summary>
        /// A null, empty or whitespace search shows every record. Otherwise the match is a
        /// case-insensitive substring test on the serial or CysavelID, e.g. "12" matches
        /// CysavelID 4123.
        /// </summary>
        private bool Filter(object item)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return true;
            }
            ICDRecord rec = item as ICDRecord;

            string search = SearchText.ToLower();
            if (rec.MeldatroSerial.ToLower().Contains(search) || rec.CysavelID.ToString().ToLower().Contains(search))
            {
                return true;
            }
            return false;
        }
        #endregion FilterRecords

        /// <summary>
        /// Fetches the full record for the picked row by its id. The callback replaces both the
        /// working copy and the original.
        /// </summary>
        private void LoadICDRecord()
        {
            if (SelectedICDRecord == null)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(ICDRecords_wc_DownloadStringCompleted);

            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/ICD/ICDRecord/?icdRecordID=" + SelectedICDRecord.ICDRecordId.ToString()));
        }

        private void ICDRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(ICDRecords_wc_DownloadStringCompleted);
            if (e.Error == null)
            {
                // The JSON is parsed twice to get two separate objects. If one instance served
                // both roles, HasChanges could never see an edit.
                ICDRecord rec = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                OrigICDRecord = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                // Assigned after OrigICDRecord, so anything reacting to this change already finds
                // the matching original in place.
                ICDRecord = rec;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadMicroiLogs()
        {
            if (SelectedICDRecord == null)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(MicroiLogs_wc_DownloadStringCompleted);

            // The logs are keyed by record id, while the log window opened by MicroILogsCommand
            // queries by serial.
            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/ICD/ReturnMicroiLogsView/?icdRecordID=" + SelectedICDRecord.ICDRecordId.ToString()));
        }

        private void MicroiLogs_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(MicroiLogs_wc_DownloadStringCompleted);
            if (e.Error == null)
            {
                MicroiLogs = JsonConvert.DeserializeObject<IEnumerable<MicroiLogsView>>(e.Result);

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public ICDRecordCollection ICDRecords
        {
            get { return _ICDRecords; }
            set
            {
                if (!object.Equals(value, ICDRecords))
                {
                    _ICDRecords = value;
                    RaisePropertyChanged(() => ICDRecords);
                    FilterRecords();
                }
            }
        }

        /// <summary>
        /// Has no field of its own. The ICDRecord setter raises its change so bindings read it
        /// again.
        /// </summary>
        public bool ICDRecordSelected
        {
            get { return ICDRecord != null; }
        }

        public ICDRecord ICDRecord
        {
            get { return _ICDRecord; }
            set
            {
                if (!object.Equals(value, ICDRecord))
                {
                    _ICDRecord = value;
                    RaisePropertyChanged(() => ICDRecord);
                    RaisePropertyChanged(() => ICDRecordSelected);
                }
            }
        }

        public IEnumerable<MicroiLogsView> MicroiLogs
        {
            get { return _MicroiLogs; }
            set
            {
                if (!object.Equals(value, MicroiLogs))
                {
                    _MicroiLogs = value;
                    RaisePropertyChanged(() => MicroiLogs);
                    
                }
            }
        }

        public ICDRecord OrigICDRecord
        {
            get { return _origICDRecord; }
            set
            {
                if (!object.Equals(value, OrigICDRecord))
                {
                    _origICDRecord = value;
                    RaisePropertyChanged(() => OrigICDRecord);
                }
            }
        }

        /// <summary>
        /// With no earlier pick, or with no unsaved edits, the new row is accepted and its record
        /// and logs load. Otherwise the save prompt decides. No accepts the row and drops the
        /// edits. Yes parks the row and starts a save. Cancel restores the earlier row.
        /// </summary>
        public ICDRecord SelectedICDRecord
        {
            get { return _selectedICDRecord; }

            set
            {
                if (!object.Equals(value, SelectedICDRecord))
                {
                    // For the very first pick, SelectedICDRecord is null, so HasChanges is never
                    // called.
                    if (SelectedICDRecord == null || HasChanges() == false)
                    {
                        _selectedICDRecord = value;
                        RaisePropertyChanged(() => SelectedICDRecord);
                        LoadICDRecord();
                        LoadMicroiLogs();
                    }
                    else
                    {
                        bool? res = AskSaveChanges();
                        if (res == false)
                        {
                            _selectedICDRecord = value;
                            RaisePropertyChanged(() => SelectedICDRecord);
                            LoadMicroiLogs();
                            LoadICDRecord();
                            return;
                        }
                        if (res == true)
                        {
                            // _selectedICDRecord still holds the old row. The selection moves only
                            // in the update callback, once the save returns.
                            newICDRecordSelection = value;
                            UpdateICDRecord();
                            return;
                        }
                        if (res == null)
                        {
                            // The bound list may already show the new row, so the old one has to
                            // be pushed back to it.
                            ReselectICDRecord();

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises null and then the old row in two separate notifications, so the bound control
        /// sees the selection change and moves back. Writing the field directly skips the setter,
        /// so no prompt and no reload run.
        /// </summary>
        private void ReselectICDRecord()
        {
            ICDRecord currICDRecord = SelectedICDRecord;
            _selectedICDRecord = null;
            RaisePropertyChanged(() => SelectedICDRecord);

            BackgroundWorker backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.DoWork += delegate(object s, DoWorkEventArgs e)
            {
                // The worker only waits. RunWorkerCompleted then restores the row, on the UI
                // thread when the worker was started from it.
                Thread.Sleep(125);
            };

            backgroundWorker1.RunWorkerCompleted += delegate(object s,
               RunWorkerCompletedEventArgs e)
               {
                   _selectedICDRecord = currICDRecord;
                   RaisePropertyChanged(() => SelectedICDRecord);
               };

            backgroundWorker1.RunWorkerAsync();
        }
        

        #region AnimalName
        public string AnimalName
        {
            get { return _AnimalName; }
            set
            {
                if (!string.Equals(value, AnimalName))
                {
                    _AnimalName = value;
                    RaisePropertyChanged(() => AnimalName);
                }
            }
        }


        #endregion AnimalName



        /// <summary>
        /// Posts the working copy as JSON. The server's answer is handled in
        /// ICDRecord_wc_uploadStringCompleted.
        /// </summary>
        private void UpdateICDRecord()
        {
            if (IsSaving)
            {
                ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(ICDRecord_wc_uploadStringCompleted);

            wc.UploadStringAsync(WebFactory.BuildUri(@"api/ICD/UpdateICDRecord/"), JsonConvert.SerializeObject(ICDRecord));
        }

        private void ICDRecord_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(ICDRecord_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                ICDRecord rec = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                
                ShowMessage("ICDRecord Updated");
                // The working copy is replaced before the error check, so the server's version,
                // with any errors it reports, becomes the record being edited.
                ICDRecord = rec;
                if (rec != null)
                {
                    if (!rec.HasErrors)
                    {
                        // Resetting the original only on success makes HasChanges false. The
                        // selection change below therefore goes through without a prompt.
                        OrigICDRecord = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                        // FirstOrDefault gives null when no row has the saved id, and
                        // IndexOf(null) gives -1, so the list is then left unchanged. For a match
                        // at index 3, the old row is removed and a fresh object is inserted at 3,
                        // keeping its position.
                        int origLoc = ICDRecords.IndexOf(ICDRecords.FirstOrDefault(r => r.ICDRecordId == rec.ICDRecordId));
                        if (origLoc >= 0)
                        {
                            ICDRecords.RemoveAt(origLoc);
                        }

                        // A third separate object, so the list entry, the original and the working
                        // copy never share an instance.
                        ICDRecord updateRec = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                        if (origLoc >= 0)
                        {
                            ICDRecords.Insert(origLoc, updateRec);
                        }
                        // A pick parked by the save prompt is taken instead of the saved record,
                        // so only one record is loaded.
                        SelectedICDRecord = newICDRecordSelection ?? updateRec;
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }

                    }
                    else
                    {
                        // When the server reports errors, the earlier row is restored and a
                        // pending close is dropped.
                        ReselectICDRecord();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectICDRecord();
            }
            // Cleared for every outcome, so a later save neither closes the view nor jumps to an
            // old pick.
            _closeSave = false;
            newICDRecordSelection = null;

            wc.Dispose();
            IsSaving = false;
        }





        #region ClosveView

        /// <summary>
        /// Raised after a save started through CloseSave has succeeded, so that subscribers can
        /// close the view.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        /// <summary>
        /// The save prompt: Yes gives true, No false, Cancel null.
        /// </summary>
        protected virtual bool? AskSaveChanges()
        {
            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            return result == MessageBoxResult.Yes ? true : result == MessageBoxResult.No ? false : null;
        }

        #endregion ClosveView




        /// <summary>
        /// Posts to the lookup-maintenance endpoint instead of the ICD update endpoint used by
        /// UpdateICDRecord.
        /// </summary>
        private void AddICDRecord()
        {
            if (ICDRecord == null)
            {
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addICDRecord_wc_uploadStringCompleted);

            wc.UploadStringAsync(WebFactory.BuildUri(@"api/lookupmaintenance/addICDRecord/"), JsonConvert.SerializeObject(ICDRecord));
        }

        private void addICDRecord_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(addICDRecord_wc_uploadStringCompleted);
            if (e.Error == null)
            {
                ICDRecord rec = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                ICDRecord = rec;
                // Assigning through the SelectedICDRecord setter applies the usual change check
                // and reload to the new record.
                SelectedICDRecord = rec;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
            // ICDRecordAdded is raised only when the upload succeeded and the returned record
            // reports no errors.
            if (e.Error == null && !ICDRecord.HasErrors)
            {
                if (ICDRecordAdded != null)
                {
                    ICDRecordAdded(this, EventArgs.Empty);
                }
                // A close happens only when CloseSave started this add.
                if (_closeSave && e.Error == null)
                {
                    CloseView(this, EventArgs.Empty);
                }
            }
            _closeSave = false;
        }
        #region addEvent
        /// <summary>
        /// Raised after an add succeeds, so listeners can react to the new record.
        /// </summary>
        public event EventHandler ICDRecordAdded;


        #endregion addEvent



        #endregion private methods


        /// <summary>
        /// Called when this view model instance is being disposed.
        /// </summary>
        /// <param name="disposing">
        /// true if being disposed.
        /// </param>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }
        #endregion public methods
    }
}
