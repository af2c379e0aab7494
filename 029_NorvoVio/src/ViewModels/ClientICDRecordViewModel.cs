/*
 * Lets a user link ICD records to one client and unlink them. The constructor sets up the commands
 * and starts two async downloads: the records not yet linked, filtered by SearchString, and the
 * records already linked. Add and Remove send one request each, using the id of the selected
 * record. On success, the returned record is moved between the two collections locally, with no
 * reload. IsUpdating allows only one add or remove in flight at a time. Edits to the search text,
 * and toggling ShowSubAgents, restart a 125 ms wait before the unlinked list is reloaded. Message
 * and ShowMessageOverlay drive a status overlay over that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class ClientICDRecordViewModel : ViewModelBase
    {
        /// <summary>
        /// Client whose links are edited. It is sent in the URL of every request this class makes.
        /// </summary>
        private int ClientId;
        /// <summary>
        /// True from the moment an add or remove request is sent until its completion handler runs.
        /// </summary>
        private bool _IsUpdating = false;

        /// <summary>
        /// The commands are created before the loads start, so they exist while both downloads are
        /// still pending.
        /// </summary>
        public ClientICDRecordViewModel(int clientId) :base()
        {
            ClientId = clientId;

            SetupCommands();
            LoadLookups();
        }

        /// <summary>
        /// Starts both downloads without waiting for either. They may finish in any order, and each
        /// handler sets only its own collection.
        /// </summary>
        private void LoadLookups()
        {
            LoadICDRecordsNotLinked();
            LoadClientICDRecords();
        }

        /// <summary>
        /// Each RelayCommand gets only an execute delegate, so every Execute method checks its own
        /// CanExecute before acting.
        /// </summary>
        private void SetupCommands()
        {
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            PreviousCommand = new RelayCommand(PreviousCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);

        }

        #region Visual Properties

        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set
            {
                if (value != IsUpdating)
                {
                    _IsUpdating = value;
                    RaisePropertyChanged(() => IsUpdating);
                }
            }
        }

        #endregion Visual Properties

        #region Closed Event

        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set { _CloseCommand = value; RaisePropertyChanged(() => CloseCommand); }
        }
        private bool CloseCommandCanExecute()
        {
            return true;
        }
        /// <summary>
        /// Raises Close only when a handler is attached. The CanExecute check always passes.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseCommandCanExecute())
            {
                if (Close != null)
                {
                    Close(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler Close;

        #endregion Closed Event

        #region Add Command

        private RelayCommand _AddCommand;
        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set { _AddCommand = value; RaisePropertyChanged(() => AddCommand); }
        }
        /// <summary>
        /// Adding needs a selection in the unlinked list, because its ICDRecordId goes into the add
        /// request.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return SelectedICDRecord != null;
        }
        private void AddCommandExecute()
        {
            if (!AddCommandCanExecute())
                return;

            AddClientICDRecord();
        }
        #endregion Add Command

        #region Remove Command

        private RelayCommand _RemoveCommand;
        public RelayCommand RemoveCommand
        {
            get { return _RemoveCommand; }
            set { _RemoveCommand = value; RaisePropertyChanged(() => RemoveCommand); }
        }
        /// <summary>
        /// Removing needs a selection in the linked list, because its ICDRecordId goes into the
        /// remove request.
        /// </summary>
        private bool RemoveCommandCanExecute()
        {
            return SelectedClientICDRecord != null;
        }
        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute())
                return;

            RemoveClientICDRecord();
        }
        #endregion Remove Command

        #region Next Command

        private RelayCommand _NextCommand;
        public RelayCommand NextCommand
        {
            get { return _NextCommand; }
            set { _NextCommand = value; RaisePropertyChanged(() => NextCommand); }
        }
        /// <summary>
        /// Next is allowed when there is no selection, or when one exists after it. For example,
        /// with 3 records and index 2 selected, 3 &gt; 2 + 1 is false, so Next does nothing.
        /// </summary>
        private bool NextCommandCanExecute()
        {
            return ICDRecords != null && ICDRecords.Any() && (SelectedICDRecord == null || ICDRecords.Count > ICDRecords.IndexOf(SelectedICDRecord) + 1);
        }
        private void NextCommandExecute()
        {
            if (NextCommandCanExecute())
            {
                // With nothing selected, Next starts at the first record.
                if (SelectedICDRecord == null)
                {
                    SelectedICDRecord = ICDRecords.First();
                }
                else
                {
                    int index = ICDRecords.IndexOf(SelectedICDRecord);
                    SelectedICDRecord = ICDRecords[index + 1];
                }
            }
        }

        #endregion Next Command

        #region Previous Command

        private RelayCommand _PreviousCommand;
        public RelayCommand PreviousCommand
        {
            get { return _PreviousCommand; }
            set { _PreviousCommand = value; RaisePropertyChanged(() => PreviousCommand); }
        }
        private bool PreviousCommandCanExecute()
        {
            // Previous is allowed when there is no selection, or when the selection is past index
            // 0.
            return ICDRecords != null && ICDRecords.Any() && (SelectedICDRecord == null || (ICDRecords.IndexOf(SelectedICDRecord) > 0));
        }
        private void PreviousCommandExecute()
        {
            if (PreviousCommandCanExecute())
            {
                // With nothing selected, Previous also starts at the first record, not the last.
                if (SelectedICDRecord == null)
                {
                    SelectedICDRecord = ICDRecords.First();
                }
                else
                {
                    int index = ICDRecords.IndexOf(SelectedICDRecord);
                    SelectedICDRecord = ICDRecords[index - 1];
                }
            }
        }

        #endregion Previous Command

        #region ICDRecords

        /// <summary>
        /// The latest request for unlinked records, kept so that a newer search can cancel it.
        /// </summary>
        private WebClient loadICDWebClient;
        private void LoadICDRecordsNotLinked()
        {
            // Cancels an older request that is still running. Its handler then sees Cancelled and
            // discards the result, so a stale search cannot overwrite a newer one.
            if (loadICDWebClient != null
                && loadICDWebClient.IsBusy)
            {
                loadICDWebClient.CancelAsync();
            }

            this.Message = "Loading Matches...";
            this.ShowMessageOverlay = true;

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            loadICDWebClient = wc;
            wc.DownloadStringCompleted += icdRecords_wc_DownloadStringCompleted;
            // A null SearchString is sent as empty. The text is percent-escaped, so "a b" is sent
            // as "a%20b".
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/ICD/ICDRecordsNotLinkedByClientId/?ClientID=" + ClientId.ToString() + "&searchstring=" + Uri.EscapeDataString(SearchString ?? "")));

        }
        private void icdRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Unsubscribes first, so this client's completion is handled only once.
            wc.DownloadStringCompleted -= icdRecords_wc_DownloadStringCompleted;

            // A cancelled request leaves the collections and the overlay untouched, because the
            // request that replaced it will set them.
            if (e.Cancelled)
            {
                wc.Dispose();
                return;
            }
            if (e.Error == null)
            {
                // Replaces the whole collection. The selection is then reset to the first record,
                // or cleared when the list is empty.
                ICDRecords = Newtonsoft.Json.JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);
                if (ICDRecords.Any())
                {
                    SelectedICDRecord = ICDRecords.First();
                    this.ShowMessageOverlay = false;
                }
                else
                {
                    // An empty result keeps the overlay up and changes its text, which hides the
                    // empty list.
                    SelectedICDRecord = null;
                    this.Message = "No Matches Found";
                    this.ShowMessageOverlay = true;
                }
            }
            else
            {
                // On error, the overlay keeps whatever message it already showed.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

        }

        /// <summary>
        /// The linked list is loaded only here, from the constructor. After that, add and remove
        /// keep it current locally.
        /// </summary>
        private void LoadClientICDRecords()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += ClientICDRecords_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/ICDRecordsLinkedByClientId/?clientId=" + ClientId.ToString()));
        }

        private void ClientICDRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ClientICDRecords_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                ClientICDRecords = Newtonsoft.Json.JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);

            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        #endregion ICDRecord

        #region Properties

        private ICDRecordCollection _ICDRecords;
        public ICDRecordCollection ICDRecords
        {
            get { return _ICDRecords; }
            set
            {
                // Assigning the same instance raises no change notification. Each deserialized
                // collection is a new instance.
                if (!Object.Equals(value, ICDRecords))
                {
                    _ICDRecords = value;
                    RaisePropertyChanged(() => ICDRecords);

                }
            }
        }

        private ICDRecordCollection _ClientICDRecords;
        public ICDRecordCollection ClientICDRecords
        {
            get { return _ClientICDRecords; }
            set
            {
                if (!Object.Equals(value, ClientICDRecords))
                {
                    _ClientICDRecords = value;
                    RaisePropertyChanged(() => ClientICDRecords);

                }
            }
        }

        private ICDRecord _SelectedICDRecord;
        public ICDRecord SelectedICDRecord
        {
            get { return _SelectedICDRecord; }
            set
            {
                if (!Object.Equals(value, SelectedICDRecord))
                {
                    _SelectedICDRecord = value;
                    RaisePropertyChanged(() => SelectedICDRecord);

                }
            }
        }


        private ICDRecord _selectedClientICDRecord;

        public ICDRecord SelectedClientICDRecord
        {
            get { return _selectedClientICDRecord; }
            set
            {
                if (!Object.Equals(value, SelectedClientICDRecord))
                {
                    _selectedClientICDRecord = value;
                    RaisePropertyChanged(() => SelectedClientICDRecord);

                }
            }
        }

        #endregion Properties

        #region Update Methods

        private void RemoveClientICDRecord()
        {
            // Blocks a second add or remove while one is in flight, and tells the user with a
            // message box.
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the request is sent, so clicks made during the round trip hit the guard
            // above.
            IsUpdating = true;


            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RemoveClientICDRecord_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/removeClientICDRecord/?ClientID=" + ClientId.ToString() + "&ICDRecordID=" + SelectedClientICDRecord.ICDRecordId.ToString()));
        }

        private void RemoveClientICDRecord_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared first, whether the request succeeded or failed, so a failed call does not
            // keep every later update blocked.
            IsUpdating = false;

            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RemoveClientICDRecord_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The server returns the record that was unlinked. A null result leaves both lists
                // unchanged.
                var ClientICDRecord = Newtonsoft.Json.JsonConvert.DeserializeObject<ICDRecord>(e.Result);

                if (ClientICDRecord != null)
                {
                    // Moves the record back into the unlinked list. Only the first linked entry
                    // with the same ICDRecordId is removed.
                    if (ICDRecords != null) ICDRecords.Add(ClientICDRecord);
                    var remove = ClientICDRecords.Where(v => (v.ICDRecordId == ClientICDRecord.ICDRecordId));
                    if (remove.Any())
                    {
                        ClientICDRecords.Remove(remove.First());
                    }
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        private void AddClientICDRecord()
        {
            // Uses the same IsUpdating guard as removal, so an add and a remove cannot overlap.
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsUpdating = true;


            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addClientICDRecord_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/addClientICDRecord/?ClientID=" + ClientId.ToString() + "&ICDRecordID=" + SelectedICDRecord.ICDRecordId.ToString()));
        }

        private void addClientICDRecord_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;

            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addClientICDRecord_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The server returns the record that was linked. A null result leaves both lists
                // unchanged.
                var ClientICDRecord = Newtonsoft.Json.JsonConvert.DeserializeObject<ICDRecord>(e.Result);

                if (ClientICDRecord != null)
                {
                    // Mirror of removal: the record is appended to the linked list, and the first
                    // unlinked entry with its ICDRecordId is removed.
                    ClientICDRecords.Add(ClientICDRecord);
                    var remove = ICDRecords.Where(v => (v.ICDRecordId == ClientICDRecord.ICDRecordId));
                    if (remove.Any())
                    {
                        ICDRecords.Remove(remove.First());
                    }
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }







        #endregion 

        #region Search Properties

        /// <summary>
        /// The current debounce worker. It is replaced on every search change.
        /// </summary>
        private BackgroundWorker searchBw;

        private bool _ShowSubAgents;
        public bool ShowSubAgents
        {
            get { return _ShowSubAgents; }
            set
            {
                // A real change to ShowSubAgents restarts the search wait, the same as editing
                // SearchString.
                if (!Object.Equals(value, ShowSubAgents))
                {
                    if (value != ShowSubAgents)
                    {
                        _ShowSubAgents = value;
                        RaisePropertyChanged(() => ShowSubAgents);

                        StartSearchWait();
                    }
                }
            }
        }

        /// <summary>
        /// Computed and has no setter, so the SearchString and SearchFocused setters raise its
        /// change.
        /// </summary>
        public bool ShowSearchWatermark
        {
            get
            {
                return String.IsNullOrWhiteSpace(SearchString)
                    && !SearchFocused;
            }
        }

        private bool _SearchFocused;
        public bool SearchFocused
        {
            get { return _SearchFocused; }
            set
            {
                if (!Object.Equals(value, SearchFocused))
                {
                    _SearchFocused = value;
                    RaisePropertyChanged(() => SearchFocused);
                    RaisePropertyChanged(() => ShowSearchWatermark);
                }
            }
        }

        private string _searchString;
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                // An ordinal comparison, so a change from null to "" counts as a change and
                // restarts the search.
                if (!String.Equals(value, SearchString))
                {
                    _searchString = value;
                    RaisePropertyChanged(() => SearchString);
                    RaisePropertyChanged(() => ShowSearchWatermark);

                    StartSearchWait();
                }
            }
        }




        /// <summary>
        /// Starts true, so the overlay covers the list until the first load hides it.
        /// </summary>
        private bool _ShowMessageOverlay = true;
        public bool ShowMessageOverlay
        {
            get { return _ShowMessageOverlay; }
            set
            {
                if (!Object.Equals(value, ShowMessageOverlay))
                {
                    _ShowMessageOverlay = value;
                    RaisePropertyChanged(() => ShowMessageOverlay);
                }
            }
        }

        private string _Message = "Search for ICD";
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                if (!String.Equals(value, Message))
                {
                    _Message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }



        /// <summary>
        /// Debounces searches. Each call cancels the pending worker and starts a new one. For
        /// example, typing "abc" quickly starts three workers, and only the last, which is not
        /// cancelled during its wait, reloads the list.
        /// </summary>
        private void StartSearchWait()
        {
            if (searchBw != null && searchBw.IsBusy)
            {
                searchBw.CancelAsync();
            }
            searchBw = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true
            };
            searchBw.DoWork += (s, e) =>
            {
                // The wait runs on the worker thread, so the UI stays responsive. Cancellation is
                // checked only after the wait.
                System.Threading.Thread.Sleep(125);
                if ((s as BackgroundWorker).CancellationPending)
                {
                    e.Cancel = true;
                }
            };
            searchBw.RunWorkerCompleted += (s, e) =>
            {
                // A cancelled worker does nothing, because its replacement will run the load.
                if (e.Cancelled)
                {
                    return;
                }

                LoadICDRecordsNotLinked();
            };
            searchBw.RunWorkerAsync();
        }


        #endregion Search Properites



        /// <summary>
        /// When disposing is true, disposes the add, remove, previous and next commands, skipping
        /// any that are null.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (AddCommand != null) AddCommand.Dispose();
                if (RemoveCommand != null) RemoveCommand.Dispose();
                 if (PreviousCommand != null) PreviousCommand.Dispose();
                if (NextCommand != null) NextCommand.Dispose();
           
            }
        }

    }
}
