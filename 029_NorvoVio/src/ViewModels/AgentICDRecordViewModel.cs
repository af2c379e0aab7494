/*
 * Links ICD records to a single agent using two lists from the server: ICDRecords holds records
 * not yet linked and is filtered by SearchString, and AgentICDRecords holds records already
 * linked. The constructor starts both downloads. Add and Remove send the selected record's id to
 * the server. On success they move the returned record from one list to the other locally instead
 * of reloading. Changes to the search text or to ShowSubAgents go through a 125 ms debounce before
 * the unlinked list reloads, and a reload cancels the previous unfinished one. Next and Previous
 * move SelectedICDRecord through the unlinked list. IsUpdating allows only one add or remove at a
 * time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NorvoVio.Helpers;
using NorvoVio.Models;

using LorvaTec.Shared;
using ObvoTia.Helpers;

using RalreTra.ViewModels;
using RalreTra.Shared;

using System.ComponentModel;

namespace NorvoVio.ViewModels
{
    public class AgentICDRecordViewModel : ViewModelBase
    {
        /// <summary>
        /// AgentID is stored before LoadLookups because both download URLs include it.
        /// </summary>
        public AgentICDRecordViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }

        #region Fields

        /// <summary>
        /// Sent as the AgentID query parameter in all four server calls this class makes.
        /// </summary>
        int AgentID;

        #endregion Fields

        #region LookUps

        /// <summary>
        /// Both downloads run at once, and either may complete first.
        /// </summary>
        void LoadLookups()
        {
            LoadICDRecordsNotLinked();
            LoadAgentICDRecords();
        }
        #endregion LookUps

        #region Setup
        void SetupCommands()
        {
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            PreviousCommand = new RelayCommand(PreviousCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
        }

        #endregion Setup

        #region Commands

        #region IsUpdating

        bool _IsUpdating = false;

        public bool IsUpdating
        {
            get
            {
                return _IsUpdating;
            }
            set
            {
                if (value != IsUpdating)
                {
                    _IsUpdating = value;
                    RaisePropertyChanged(() => IsUpdating);
                }
            }
        }
        #endregion IsUpdating


        #region AddCommand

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
        /// Depends only on a selection in the unlinked list. Add moves that record into the linked
        /// list.
        /// </summary>
        bool AddCommandCanExecute()
        {
            if (SelectedICDRecord != null)
            {
                return true;
            }
            return false;
        }

        void AddCommandExecute()
        {
            if (!AddCommandCanExecute())
            {
                return;
            }

            AddAgentICDRecord();
        }

        #endregion AddCommand

        #region RemoveCommand

        RelayCommand _RemoveCommand;

        public RelayCommand RemoveCommand
        {
            get
            {
                return _RemoveCommand;
            }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);
            }
        }

        /// <summary>
        /// Depends on a selection in the linked list, which is the record that Remove sends back to
        /// the unlinked list.
        /// </summary>
        bool RemoveCommandCanExecute()
        {
            if (SelectedAgentICDRecord != null)
            {
                return true;
            }
            return false;
        }

        void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute())
            {
                return;
            }
            RemoveAgentICDRecord();
        }

        #endregion RemoveCommand

        #region NextCommand
        RelayCommand _NextCommand;

        public RelayCommand NextCommand
        {
            get
            {
                return _NextCommand;
            }
            set
            {
                _NextCommand = value;
                RaisePropertyChanged(() => NextCommand);
            }
        }

        /// <summary>
        /// True when there is a record after the current one, or when nothing is selected and the
        /// list is not empty. With 3 records and index 1 selected, 3 &gt; 2 is true. With index 2
        /// selected, 3 &gt; 3 is false. A selection that is not in the list gives IndexOf -1, so 3
        /// &gt; 0 is true and Next moves to index 0.
        /// </summary>
        bool NextCommandCanExecute()
        {
            return ICDRecords != null && ICDRecords.Any() && (SelectedICDRecord == null || ICDRecords.Count > ICDRecords.IndexOf(SelectedICDRecord) + 1);
        }

        void NextCommandExecute()
        {
            if (!NextCommandCanExecute())
            {
                return;
            }

            // With no selection, Next starts at the first record instead of skipping it.
            if (SelectedICDRecord == null)
            {
                SelectedICDRecord = ICDRecords.First();
            }
            else
            {
                int currentIndex = ICDRecords.IndexOf(SelectedICDRecord);
                SelectedICDRecord = ICDRecords[currentIndex + 1];
            }
        }

        #endregion


        #region PreviousCommand

        RelayCommand _PreviousCommand;

        public RelayCommand PreviousCommand
        {
            get
            {
                return _PreviousCommand;
            }
            set
            {
                _PreviousCommand = value;
                RaisePropertyChanged(() => PreviousCommand);
            }
        }

        bool PreviousCommandCanExecute()
        {
            // True only when the selection sits after the first record, or when nothing is
            // selected. A selection that is not in the list gives -1, so the command does nothing.
            return ICDRecords != null && ICDRecords.Any() && (SelectedICDRecord == null || ICDRecords.IndexOf(SelectedICDRecord) > 0);
        }

        void PreviousCommandExecute()
        {
            if (!PreviousCommandCanExecute())
            {
                return;
            }

            // As with Next, no selection starts at the first record.
            if (SelectedICDRecord == null)
            {
                SelectedICDRecord = ICDRecords.First();
            }
            else
            {
                int currentIndex = ICDRecords.IndexOf(SelectedICDRecord);
                SelectedICDRecord = ICDRecords[currentIndex - 1];
            }
        }

        #endregion


        #endregion Commands

        #region Functions

        #region LoadICDRecords

        /// <summary>
        /// Holds the most recent unlinked-records download so that a newer search can cancel it
        /// before it overwrites the results.
        /// </summary>
        WebClient loadICDWebClient;

        ICDRecordCollection _ICDRecords;

        /// <summary>
        /// Cancelling a busy earlier client makes its completion return early, so only the latest
        /// search fills ICDRecords. A null SearchString is sent as empty, and the text is escaped
        /// for the query string.
        /// </summary>
        void LoadICDRecordsNotLinked()
        {
            if (loadICDWebClient != null && loadICDWebClient.IsBusy)
            {
                loadICDWebClient.CancelAsync();
            }

            Message = "Loading Matches...";
            ShowMessageOverlay = true;

            WebClient wc = WebFactory.ReturnWebClient();
            loadICDWebClient = wc;
            wc.DownloadStringCompleted += icdRecords_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/ICDRecordsNotLinkedByAgentID/?AgentID=" + AgentID.ToString() + "&searchstring=" + Uri.EscapeDataString(SearchString ?? "")));
        }

        /// <summary>
        /// A cancelled download is only disposed. A successful one replaces ICDRecords and selects
        /// its first record, or, if empty, clears the selection and shows "No Matches Found". On
        /// error the overlay is left as it was.
        /// </summary>
        void icdRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= icdRecords_wc_DownloadStringCompleted;
            if (e.Cancelled)
            {
                wc.Dispose();
                return;
            }
            if (e.Error == null)
            {

                if (e.Error == null)
                {
                    ICDRecords = JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);
                    if (ICDRecords.Any())
                    {
                        SelectedICDRecord = ICDRecords.First();
                        ShowMessageOverlay = false;
                    }
                    else
                    {
                        SelectedICDRecord = null;
                        Message = "No Matches Found";
                        ShowMessageOverlay = true;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public ICDRecordCollection ICDRecords
        {
            get
            {
                return _ICDRecords;
            }
            set
            {
                if (!Object.Equals(value, ICDRecords))
                {
                    _ICDRecords = value;
                    RaisePropertyChanged(() => ICDRecords);
                }
            }
        }

        #endregion LoadICDRecords

        #region LoadAgentICDRecords
        ICDRecordCollection _AgentICDRecords;

        /// <summary>
        /// Unlike the unlinked load, this client is neither tracked nor cancelled. In this class it
        /// runs only from LoadLookups.
        /// </summary>
        void LoadAgentICDRecords()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += AgentICDRecords_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/ICDRecordsLinkedByAgentID/?AgentID=" + AgentID.ToString()));

        }

        void AgentICDRecords_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= AgentICDRecords_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                AgentICDRecords = JsonConvert.DeserializeObject<ICDRecordCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public ICDRecordCollection AgentICDRecords
        {
            get
            {
                return _AgentICDRecords;
            }
            set
            {
                if (!Object.Equals(value, AgentICDRecords))
                {
                    _AgentICDRecords = value;
                    RaisePropertyChanged(() => AgentICDRecords);
                }
            }
        }
        #endregion LoadAgentICDRecords


        #region SelectedRecord

        /// <summary>
        /// Bound to the unlinked list. Add reads it, and Next and Previous move it.
        /// </summary>
        ICDRecord _SelectedICDRecord;

        public ICDRecord SelectedICDRecord
        {
            get
            {
                return _SelectedICDRecord;
            }
            set
            {
                if (!Object.Equals(value, SelectedICDRecord))
                {
                    _SelectedICDRecord = value;
                    RaisePropertyChanged(() => SelectedICDRecord);
                }
            }
        }


        /// <summary>
        /// Bound to the linked list and read by Remove.
        /// </summary>
        ICDRecord _selectedAgentICDRecord;

        public ICDRecord SelectedAgentICDRecord
        {
            get
            {
                return _selectedAgentICDRecord;
            }
            set
            {
                if (!Object.Equals(value, SelectedAgentICDRecord))
                {
                    _selectedAgentICDRecord = value;
                    RaisePropertyChanged(() => SelectedAgentICDRecord);
                }
            }
        }
        #endregion SelectedRecord

        /// <summary>
        /// Reads SelectedAgentICDRecord.ICDRecordId when the request is built. IsUpdating is shared
        /// with add and cleared only in the completion handler.
        /// </summary>
        void RemoveAgentICDRecord()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsUpdating = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RemoveAgentICDRecord_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/removeAgentICDRecord/?AgentID=" + AgentID.ToString() + "&ICDRecordID=" + SelectedAgentICDRecord.ICDRecordId.ToString()));
        }

        /// <summary>
        /// IsUpdating is cleared first, so a failed request can be retried. The server returns the
        /// unlinked record. It is appended to the end of the unlinked list whatever the current
        /// search text, and the first linked entry with the same ICDRecordId is removed. A null
        /// record leaves both lists unchanged.
        /// </summary>
        void RemoveAgentICDRecord_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RemoveAgentICDRecord_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ICDRecord AgentICDRecord = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                if (AgentICDRecord != null)
                {
                    if (ICDRecords != null) ICDRecords.Add(AgentICDRecord);
                    var removeV = AgentICDRecords.Where(v => v.ICDRecordId == AgentICDRecord.ICDRecordId);
                    if (removeV.Any())
                    {
                        AgentICDRecords.Remove(removeV.First());
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Mirror of RemoveAgentICDRecord, using SelectedICDRecord from the unlinked list.
        /// </summary>
        void AddAgentICDRecord()
        {
            if (IsUpdating)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsUpdating = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addAgentICDRecord_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/addAgentICDRecord/?AgentID=" + AgentID.ToString() + "&ICDRecordID=" + SelectedICDRecord.ICDRecordId.ToString()));
        }

        /// <summary>
        /// The returned record is appended to the linked list, and the first unlinked entry with
        /// the same ICDRecordId is removed. A null record leaves both lists unchanged.
        /// </summary>
        void addAgentICDRecord_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addAgentICDRecord_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ICDRecord AgentICDRecord = JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                if (AgentICDRecord != null)
                {
                    AgentICDRecords.Add(AgentICDRecord);

                    var removeV = ICDRecords.Where(v => v.ICDRecordId == AgentICDRecord.ICDRecordId);
                    if (removeV.Any())
                    {
                        ICDRecords.Remove(removeV.First());
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        #region ShowSubAgents

        bool _ShowSubAgents;

        /// <summary>
        /// Toggling this value starts the same debounced reload of the unlinked list as editing the
        /// search text.
        /// </summary>
        public bool ShowSubAgents
        {
            get
            {
                return _ShowSubAgents;
            }
            set
            {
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

        #endregion ShowSubAgents


        #region Search Textbox

        BackgroundWorker searchBw;

        /// <summary>
        /// Computed with no backing field, so the SearchString and SearchFocused setters both raise
        /// its change notice.
        /// </summary>
        public bool ShowSearchWatermark
        {
            get
            {
                return string.IsNullOrWhiteSpace(SearchString) && !SearchFocused;
            }
        }

        bool _SearchFocused;

        public bool SearchFocused
        {
            get
            {
                return _SearchFocused;
            }
            set
            {
                if (!object.Equals(value, SearchFocused))
                {
                    _SearchFocused = value;
                    RaisePropertyChanged(() => SearchFocused);
                    RaisePropertyChanged(() => ShowSearchWatermark);
                }
            }
        }

        string _searchString;

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                if (!string.Equals(value, SearchString))
                {
                    _searchString = value;
                    RaisePropertyChanged(() => SearchString);
                    RaisePropertyChanged(() => ShowSearchWatermark);
                    StartSearchWait();
                }
            }
        }

        #endregion Search Textbox

        #region ShowMessageOverlay

        /// <summary>
        /// Starts true, so the overlay shows "Search for ICD" until the first unlinked load
        /// completes.
        /// </summary>
        bool _ShowMessageOverlay = true;

        public bool ShowMessageOverlay
        {
            get
            {
                return _ShowMessageOverlay;
            }
            set
            {
                if (!Object.Equals(value, ShowMessageOverlay))
                {
                    _ShowMessageOverlay = value;
                    RaisePropertyChanged(() => ShowMessageOverlay);
                }
            }
        }
        #endregion

        #region Message

        /// <summary>
        /// Replaced by "Loading Matches..." while loading and by "No Matches Found" when a search
        /// returns nothing.
        /// </summary>
        string _Message = "Search for ICD";

        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                if (!string.Equals(value, Message))
                {
                    _Message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Debounce. Each call flags any running worker to cancel and starts a new one that sleeps
        /// for 125 ms, and only a worker not flagged during its sleep reloads. For example, typing
        /// two characters 100 ms apart flags the first worker, which ends its sleep with Cancel set
        /// and skips the load, so only the second worker loads. The field always points at the
        /// newest worker.
        /// </summary>
        void StartSearchWait()
        {
            if (searchBw != null && searchBw.IsBusy)
            {
                searchBw.CancelAsync();
            }

            searchBw = new BackgroundWorker();
            searchBw.WorkerSupportsCancellation = true;

            searchBw.DoWork += (s, e) =>
            {
                System.Threading.Thread.Sleep(125);
                if (((BackgroundWorker)s).CancellationPending)
                {
                    e.Cancel = true;
                }
            };

            // With BackgroundWorker started from the WPF UI thread, this runs back on that thread.
            // That is why LoadICDRecordsNotLinked can set bound properties here.
            searchBw.RunWorkerCompleted += (s, e) =>
            {
                if (e.Cancelled)
                {
                    return;
                }
                LoadICDRecordsNotLinked();
            };
            searchBw.RunWorkerAsync();
        }

        #endregion Functions

        #region IDisposable Support

        /// <summary>
        /// Each of the four commands is checked for null before it is disposed.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (AddCommand != null)
                {
                    AddCommand.Dispose();
                }

                if (RemoveCommand != null)
                {
                    RemoveCommand.Dispose();
                }

                if (PreviousCommand != null)
                {
                    PreviousCommand.Dispose();
                }

                if (NextCommand != null)
                {
                    NextCommand.Dispose();
                }
            }
        }

        #endregion IDisposable Support

    }

}
