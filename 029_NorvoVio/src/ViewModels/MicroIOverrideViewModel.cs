/*
 * Edits the MicroI override parameter sets for one Meldatro serial number. It loads them, along
 * with an animal-type lookup, from web API calls, and sends all edits back in a single upload.
 * LoadOverrideParams must be called first: it sets the serial that the URLs and new records use,
 * then starts both asynchronous downloads, whose handlers replace AnimalTypes and OverrideParams.
 * The commands act on CurrentOverrideParams, the selected item, and deleting an item queues its id
 * in DeletedIds. Save and Close both go through HasChanges, and a save started from the close
 * prompt closes the window only after the upload reply arrives.
 */
namespace NorvoVio.ViewModels
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net;
    using NorvoVio.Models;
    using RalreTra.ViewModels;
    using RalreTra.Models;
    using RalreTra.Controls;
    using FecpakG2DataSync.Helpers;
    using FecpakG2DataSync.Entities;
    using Newtonsoft.Json;
    using ObvoTia.Helpers;

    public class MicroIOverrideViewModel : ViewModelBase
    {
        private string _MeldatroSerialNumber;
        /// <summary>
        /// Ids of overrides that already carry a positive id and were removed in this session. They
        /// are sent with the next save and reset after a successful one.
        /// </summary>
        private List<int> _DeletedIds;
        private ObservableCollection<MicroIOverrideParameterItemViewModel> _OverrideParams;
        private MicroIOverrideParameterItemViewModel _CurrentOverrideParams;
        private AnimalTypeCollection _AnimalTypes;
        private IntegerValue _SelectedClientOffset;
        private IntegerValue _SelectedStaffOffset;
        private string _NewClientOffset;
        private string _NewStaffOffset;
        /// <summary>
        /// Set only by the Yes branch of Closing, then read and cleared by the upload handler. It
        /// is cleared on failure too, so a failed save leaves the window open.
        /// </summary>
        private bool _CloseAfterSave;

        public MicroIOverrideViewModel()
        {
            SetupCommands();
        }

        #region Commands
        /// <summary>
        /// Pairs each command property with its handler. The constructor calls this, so the pairing
        /// is in place once the object is built.
        /// </summary>
        private void SetupCommands()
        {
            SetupCommand(() => ClearOffsetIsFromHomeCommand, ClearOffsetIsFromHomeCommandExecute);
            SetupCommand(() => ClearClientExposureAutoCommand, ClearClientExposureAutoCommandExecute);
            SetupCommand(() => ClearStaffExposureAutoCommand, ClearStaffExposureAutoCommandExecute);
            SetupCommand(() => RemoveClientOffsetCommand, RemoveClientOffsetCommandExecute);
            SetupCommand(() => RemoveStaffOffsetCommand, RemoveStaffOffsetCommandExecute);
            SetupCommand(() => AddClientOffsetCommand, AddClientOffsetCommandExecute);
            SetupCommand(() => AddStaffOffsetCommand, AddStaffOffsetCommandExecute);
            SetupCommand(() => NewOverrideCommand, NewOverrideCommandExecute);
            SetupCommand(() => DeleteOverrideCommand, DeleteOverrideCommandExecute);
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            SetupCommand(() => SaveCommand, SaveCommandExecute);
        }

        public RelayCommand ClearOffsetIsFromHomeCommand { get; set; }
        /// <summary>
        /// Null, not false, leaves the flag unset on the selected item. With nothing selected the
        /// command does nothing.
        /// </summary>
        private void ClearOffsetIsFromHomeCommandExecute()
        {
            if(CurrentOverrideParams == null)
            {
                return;
            }
            CurrentOverrideParams.OffsetIsFromHome = null;
        }

        public RelayCommand ClearClientExposureAutoCommand { get; set; }
        /// <summary>
        /// Same pattern as above, for the client camera's exposure flag.
        /// </summary>
        private void ClearClientExposureAutoCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                return;
            }
            CurrentOverrideParams.ClientMicroICameraExposureAuto = null;
        }

        public RelayCommand ClearStaffExposureAutoCommand { get; set; }
        /// <summary>
        /// Same pattern again, for the staff camera's exposure flag.
        /// </summary>
        private void ClearStaffExposureAutoCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                return;
            }
            CurrentOverrideParams.StaffMicroICameraExposureAuto = null;
        }

        public RelayCommand RemoveClientOffsetCommand { get; set; }
        /// <summary>
        /// Needs both a selected override and a selected client offset. Only the client
        /// focus-height list of the current item is touched.
        /// </summary>
        private void RemoveClientOffsetCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                return;
            }
            if(SelectedClientOffset == null)
            {
                MessageHelper.ShowMessage("Please select and offset to remove");
                return;
            }
            CurrentOverrideParams.ClientMicroIManualFocusHeights.Remove(SelectedClientOffset);
        }

        public RelayCommand AddClientOffsetCommand { get; set; }
        /// <summary>
        /// The text is validated in two steps before anything is added. Blank or whitespace-only
        /// input is rejected first, then int.TryParse must succeed. For example, "12" adds a value
        /// of 12, while "1.5", "abc" or a number beyond the int range are each rejected with a
        /// message and nothing is added.
        /// </summary>
        private void AddClientOffsetCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(NewClientOffset))
            {
                MessageHelper.ShowMessage("Please enter a new offset to Add");
                return;
            }
            int offsetValue = 0;
            // TryParse writes into offsetValue, so its initial 0 is never what gets added.
            if(!int.TryParse(NewClientOffset,out offsetValue))
            {
                MessageHelper.ShowMessage("Please ensure the new offset is a number");
                return;
            }
            CurrentOverrideParams.ClientMicroIManualFocusHeights.Add(new IntegerValue(offsetValue));

        }

        public RelayCommand RemoveStaffOffsetCommand { get; set; }
        /// <summary>
        /// Mirrors the client removal but works on the staff focus-height list and
        /// SelectedStaffOffset.
        /// </summary>
        private void RemoveStaffOffsetCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                return;
            }
            if (SelectedStaffOffset == null)
            {
                MessageHelper.ShowMessage("Please select and offset to remove");
                return;
            }
            CurrentOverrideParams.StaffMicroIManualFocusHeights.Remove(SelectedStaffOffset);
        }

        public RelayCommand AddStaffOffsetCommand { get; set; }
        /// <summary>
        /// Mirrors the client add, with the same validation steps, but reads NewStaffOffset and
        /// adds to the staff list.
        /// </summary>
        private void AddStaffOffsetCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(NewStaffOffset))
            {
                MessageHelper.ShowMessage("Please enter a new offset to Add");
                return;
            }
            int offsetValue = 0;
            if (!int.TryParse(NewStaffOffset, out offsetValue))
            {
                MessageHelper.ShowMessage("Please ensure the new offset is a number");
                return;
            }
            CurrentOverrideParams.StaffMicroIManualFocusHeights.Add(new IntegerValue(offsetValue));

        }

        public RelayCommand NewOverrideCommand { get; set; }
        /// <summary>
        /// Builds a fresh record for the current serial and selects it, so the editor switches to
        /// it at once.
        /// </summary>
        private void NewOverrideCommandExecute()
        {
            MicroIOverrideParameterItemViewModel newOverride = new MicroIOverrideParameterItemViewModel(new MicroIOverrideParameter(),this);
            newOverride.Data.MicroISerialNumber = MeldatroSerialNumber;
            newOverride.UEyeParameters = true;
            // -1 matches the "All Species" entry that the lookup handler inserts at the top of
            // AnimalTypes, so a new override starts on that entry.
            newOverride.AnimalTypeId = -1;
            OverrideParams.Add(newOverride);
            CurrentOverrideParams = newOverride;
        }

        public RelayCommand DeleteOverrideCommand { get; set; }
        /// <summary>
        /// Only a "No" answer cancels. Any other result removes the item from the list.
        /// </summary>
        private void DeleteOverrideCommandExecute()
        {
            if (CurrentOverrideParams == null)
            {
                MessageHelper.ShowMessage("Please select an override to delete");
                return;
            }
            // The id is read before the item is removed, because removal does not clear the
            // selection held in CurrentOverrideParams.
            var deleteId = CurrentOverrideParams.Data.Id;
            if(MessageHelper.ShowMessage("Are you sure you want to delete the selected Override","Confirm Deletion",MessageBoxButton.YesNo)==MessageBoxResult.No) {
                return;
            }
            OverrideParams.Remove(CurrentOverrideParams);
            // Only ids above zero are queued for the server. Any other id is simply dropped from
            // the local list and never sent.
            if (deleteId > 0)
            {
                DeletedIds.Add(deleteId);
            }

        }

        public RelayCommand SaveCommand { get; set; }
        /// <summary>
        /// The upload is started only when HasChanges finds something to send. Otherwise the user
        /// is told nothing changed.
        /// </summary>
        private void SaveCommandExecute()
        {
            if (HasChanges())
            {
                SaveChanges();
            }
            else
            {
                MessageDisplayWindow.ShowDialog("No changes were detected.");
            }
            return;
        }

        public RelayCommand CloseCommand { get; set; }
        /// <summary>
        /// Closing decides whether the window may go now. When it returns false after a Yes, the
        /// close comes later from the upload handler.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (Closing())
            {
                DoClose();
            }
        }

        /// <summary>
        /// Raises Close only when a handler is attached. Both the close command and a successful
        /// save-then-close end here.
        /// </summary>
        private void DoClose()
        {
            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }
        public event EventHandler Close;
        #endregion

        /// <summary>
        /// Returns true when any id is queued for deletion or any item reports HasChanges. With no
        /// items and no deletions it returns false.
        /// </summary>
        private bool HasChanges()
        {
            if (OverrideParams == null && !DeletedIds.Any())
            {
                return false;
            }
            var cachesChanges = from v in OverrideParams
                                where v.HasChanges
                                select v;
            return DeletedIds.Any() || cachesChanges.Any();
        }


        /// <summary>
        /// Returns true when the caller may close at once.
        /// </summary>
        public bool Closing()
        {

            if (HasChanges())
            {
                // We need to show a prompt if the user is trying to close but has changes.
                var savePromptResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?",cancelEnabled: true);
                // Cancel keeps the window open. Yes keeps it open until the save succeeds, then
                // closes it. No, and any other result, close without saving.
                switch (savePromptResult)
                {
                    case MessageBoxResult.Cancel:
                        return false;
                    case MessageBoxResult.Yes:
                        _CloseAfterSave = true;
                        SaveChanges();
                        return false;
                    case MessageBoxResult.No:
                        return true;
                    default:
                        return true;
                }
            }
            else
            {
                // No changes so we can close
                return true;
            }
        }

        /// <summary>
        /// Sends every record in OverrideParams, changed or not, together with the queued deleted
        /// ids, as one JSON body to an endpoint keyed by the serial number. The call is
        /// asynchronous, so true here means only that the upload started. The outcome is handled in
        /// wc_Parameters_UploadStringCompleted.
        /// </summary>
        private bool SaveChanges()
        {
            var wc_Parameters = WebFactory.ReturnWebClient();
            wc_Parameters.UploadStringCompleted += wc_Parameters_UploadStringCompleted;
            MicroIOverrideChange change = new MicroIOverrideChange();
            // This LINQ query is deferred, so the records are read when JsonConvert serializes the
            // change, which happens in the same call below.
            change.Records = from v in OverrideParams
                             select v.Data;
            change.DeletedRecordIds = DeletedIds;
            wc_Parameters.UploadStringAsync(WebFactory.BuildUri(string.Format("api/icd/UpdateMicroIOverrideParameters/{0}", MeldatroSerialNumber)), JsonConvert.SerializeObject(change));
            return true;
        }

        void wc_Parameters_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc_Parameters = (WebClient)sender;
            wc_Parameters.DownloadStringCompleted -= wc_Parameters_DownloadStringCompleted;
            // The flag is copied and cleared first, so a later save started by Save rather than by
            // the close prompt does not close the window.
            var closeAfterSave = _CloseAfterSave;
            _CloseAfterSave = false;

            if (e.Error == null)
            {
                // The reply is treated as the full stored list. It is rebuilt into new item view
                // models, and the OverrideParams setter then selects the first one.
                var results = JsonConvert.DeserializeObject<IEnumerable<MicroIOverrideParameter>>(e.Result);
                OverrideParams = new ObservableCollection<MicroIOverrideParameterItemViewModel>(from v in results
                                                                                                     select new MicroIOverrideParameterItemViewModel(v, this));
                // Setting null makes the DeletedIds getter return a new empty list, so the
                // deletions just sent are not sent again.
                DeletedIds = null;
                if (closeAfterSave)
                {
                    DoClose();
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // The client is disposed on both success and failure. Each save creates its own client
            // from WebFactory.
            wc_Parameters.Dispose();

        }

        /// <summary>
        /// A blank serial throws before anything is loaded. The serial is set before the loads
        /// start, because DoLoadOverrideParams builds its URL from it. The two downloads then run
        /// concurrently, with no fixed order between their completions.
        /// </summary>
        public void LoadOverrideParams(string meldatroSerial)
        {
            if (string.IsNullOrWhiteSpace(meldatroSerial))
            {
                throw new ArgumentException("Meldatro Serial number is required", "meldatroSerial");
            }
            MeldatroSerialNumber = meldatroSerial;
            LoadLookups();
            DoLoadOverrideParams();
        }

        /// <summary>
        /// Skipped in the designer so no web call is made there.
        /// </summary>
        private void LoadLookups()
        {
            if(ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                return;
            }
            var wc_animalTypes = WebFactory.ReturnWebClient();
            wc_animalTypes.DownloadStringCompleted += wc_animalTypes_DownloadStringCompleted;
            wc_animalTypes.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/animaltypes/"));
        }

        /// <summary>
        /// Unsubscribes and disposes its own client whether or not the call succeeded.
        /// </summary>
        void wc_animalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc_animalTypes = (WebClient)sender;
            wc_animalTypes.DownloadStringCompleted -= wc_animalTypes_DownloadStringCompleted;

            if (e.Error == null)
            {
                AnimalTypeCollection Types = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
                // Inserting at index 0 puts "All Species" with id -1 first in the list. That is
                // the id NewOverrideCommandExecute gives new overrides.
                Types.Insert(0, new AnimalType() { AnimalTypeID = -1, AnimalName = "All Species" });
                AnimalTypes = Types;

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc_animalTypes.Dispose();
        }

        /// <summary>
        /// A blank serial gives an empty list instead of a request. Design mode returns before any
        /// web client is created.
        /// </summary>
        private void DoLoadOverrideParams()
        {
            if (string.IsNullOrWhiteSpace(MeldatroSerialNumber))
            {
                OverrideParams = new ObservableCollection<MicroIOverrideParameterItemViewModel>();
                return;
            }
            if (ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                return;
            }
            var wc_Parameters = WebFactory.ReturnWebClient();
            wc_Parameters.DownloadStringCompleted += wc_Parameters_DownloadStringCompleted;
            wc_Parameters.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/icd/MicroIOverrideParameters/{0}", MeldatroSerialNumber)));
        }

        /// <summary>
        /// On success the whole collection is replaced, which also selects the first item if there
        /// is one. On error the old list stays and the error goes to WebErrorHelper.
        /// </summary>
        void wc_Parameters_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc_Parameters = (WebClient)sender;
            wc_Parameters.DownloadStringCompleted -= wc_Parameters_DownloadStringCompleted;

            if (e.Error == null)
            {
                var results = JsonConvert.DeserializeObject<IEnumerable<MicroIOverrideParameter>>(e.Result);
                OverrideParams = new ObservableCollection<MicroIOverrideParameterItemViewModel>(from v in results
                                                                                                 select new MicroIOverrideParameterItemViewModel(v,this));
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc_Parameters.Dispose();
        }


        #region Properties

        /// <summary>
        /// Only LoadOverrideParams sets this, and change notification is raised only when the value
        /// really differs.
        /// </summary>
        public string MeldatroSerialNumber
        {
            get { return _MeldatroSerialNumber; }
            private set
            {
                if (!Object.Equals(value, MeldatroSerialNumber))
                {
                    _MeldatroSerialNumber = value;
                    RaisePropertyChanged(() => MeldatroSerialNumber);
                }
            }
        }

        /// <summary>
        /// Never returns null to callers. The getter creates an empty list on demand, so setting
        /// null, as after a save, just resets the queue.
        /// </summary>
        public List<int> DeletedIds
        {
            get
            {
                if(_DeletedIds==null)
                {
                    _DeletedIds = new List<int>();
                }
                return _DeletedIds;
            }

            set
            {
                // The comparison calls the getter, which may first create an empty list. Assigning
                // null therefore differs from it, so the null is stored and a notification raised.
                if (!Object.Equals(value, DeletedIds))
                {
                    _DeletedIds = value;
                    RaisePropertyChanged(() => DeletedIds);
                }
            }
        }

        /// <summary>
        /// Like DeletedIds, reading this never yields null.
        /// </summary>
        public ObservableCollection<MicroIOverrideParameterItemViewModel> OverrideParams
        {
            get
            {
                if(_OverrideParams==null)
                {
                    _OverrideParams = new ObservableCollection<MicroIOverrideParameterItemViewModel>();
                }
                return _OverrideParams;
            }
            set
            {
                // A collection with the same reference is not reassigned. A different one is
                // stored, announced, and, when not empty, its first item becomes
                // CurrentOverrideParams. An empty collection leaves the previous selection in
                // place.
                if (!Object.Equals(value, OverrideParams))
                {
                    _OverrideParams = value;
                    RaisePropertyChanged(() => OverrideParams);
                    if(OverrideParams!=null && OverrideParams.Any())
                    {
                        CurrentOverrideParams = OverrideParams.First();
                    }
                }
            }
        }

        /// <summary>
        /// The item every command edits or deletes. It may be null, which the commands check before
        /// using it.
        /// </summary>
        public MicroIOverrideParameterItemViewModel CurrentOverrideParams
        {
            get
            {
                return _CurrentOverrideParams;
            }

            set
            {
                if (!Object.Equals(value, CurrentOverrideParams))
                {
                    _CurrentOverrideParams = value;
                    RaisePropertyChanged(() => CurrentOverrideParams);
                }
            }
        }

        /// <summary>
        /// Stays null until the lookup download succeeds. It is then replaced as a whole, with "All
        /// Species" first.
        /// </summary>
        public AnimalTypeCollection AnimalTypes
        {
            get
            {
                return _AnimalTypes;
            }
            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    _AnimalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        /// <summary>
        /// The selected entry in the client offset list, used only by RemoveClientOffsetCommand.
        /// </summary>
        public IntegerValue SelectedClientOffset
        {
            get
            {
                return _SelectedClientOffset;
            }

            set
            {
                if (!Object.Equals(value, SelectedClientOffset))
                {
                    _SelectedClientOffset = value;
                    RaisePropertyChanged(() => SelectedClientOffset);
                }
            }
        }

        /// <summary>
        /// The selected entry in the staff offset list, used only by RemoveStaffOffsetCommand.
        /// </summary>
        public IntegerValue SelectedStaffOffset
        {
            get
            {
                return _SelectedStaffOffset;
            }

            set
            {
                if (!Object.Equals(value, SelectedStaffOffset))
                {
                    _SelectedStaffOffset = value;
                    RaisePropertyChanged(() => SelectedStaffOffset);
                }
            }
        }

        /// <summary>
        /// Raw text for a new client offset. It is parsed only when AddClientOffsetCommand runs,
        /// and it is not cleared after a successful add.
        /// </summary>
        public string NewClientOffset
        {
            get
            {
                return _NewClientOffset;
            }

            set
            {
                if (!Object.Equals(value, NewClientOffset))
                {
                    _NewClientOffset = value;
                    RaisePropertyChanged(() => NewClientOffset);
                }
            }
        }

        /// <summary>
        /// Raw text for a new staff offset. It is parsed only by AddStaffOffsetCommand and is
        /// likewise kept after adding.
        /// </summary>
        public string NewStaffOffset
        {
            get
            {
                return _NewStaffOffset;
            }

            set
            {
                if (!Object.Equals(value, NewStaffOffset))
                {
                    _NewStaffOffset = value;
                    RaisePropertyChanged(() => NewStaffOffset);
                }
            }
        }


        #endregion
    }
}
