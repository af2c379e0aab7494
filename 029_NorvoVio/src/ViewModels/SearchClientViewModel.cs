/*
 * Drives a client search screen. Changes to the search text, the active-only and sub-agent
 * filters, or the page go through StartSearchWait, a short restartable background delay, so only
 * the latest change reaches LoadClients. LoadClients sends a paged web API request; its JSON reply
 * fills ClientSearch and selects the first result. Choosing an agent calls LoadClients directly.
 * Each request cancels the previous busy WebClient before replacing it, and each completion
 * handler unhooks and disposes its client. Export fetches client rows into a user-chosen CSV file
 * and then reloads the page. Selecting or creating a client raises ClientSelected, and
 * CloseCommand raises Close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;

//Custom
using NorvoVio.Models;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Helpers;
using RalreTra.ViewModels;

using Microsoft.Win32;
using System.IO;
using RalreTra;
using RalreTra.Shared;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Net;
using System.Windows;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Holds the search state, paging position, selection and agent tree for one search screen.
    /// Most reloads run through the debounce worker, and the overlay flag gates selection.
    /// </summary>
    public class SearchClientViewModel : ViewModelBase
    {
        /// <summary>
        /// Zero-based page number. It is multiplied by pageSize to give SkipNum, and every filter,
        /// search or agent change resets it to 0.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Set only by the constructors. In LoadClients, true picks the returnActiveSearchClients
        /// endpoint and false picks returnSearchClients.
        /// </summary>
        private bool searchActiveClients = true;
        /// <summary>
        /// May be null when the first constructor is used. Every request then sends staffId=0, and
        /// StaffName is empty.
        /// </summary>
        private Staff StaffMember;

        /// <summary>
        /// Static, so one function serves every instance. A null function hides the new-client
        /// option through ShowNewClient. A non-null return value is taken as the ID of the newly
        /// created client.
        /// </summary>
        public static Func<Staff, int?> NewClientWindowFunction { get; set; }

        public bool ShowNewClient
        {
            get
            {
                return NewClientWindowFunction != null;
            }
        }

        /// <summary>
        /// The number of rows the server skips for the current page. For example, pageIndex 2 with
        /// pageSize 12 gives 24, so the page starts at the 25th match.
        /// </summary>
        private int SkipNum { get { return pageIndex * pageSize; } }
        private int pageSize = 12;

        #region Commands
        #region Close

        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }

            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }
        #endregion
        #region NextPage

        private RelayCommand _NextPageCommand;
        public RelayCommand NextPageCommand
        {
            get { return _NextPageCommand; }
            set
            {
                _NextPageCommand = value;
                RaisePropertyChanged(() => NextPageCommand);
            }
        }

        private bool NextPageCommandCanExecute()
        {
            // Another page exists only if the total count goes past the end of this page. With 30
            // results, pageIndex 1 gives 30 > 24, which is true, and pageIndex 2 gives 30 > 36,
            // which is false, so the third page is the last.
            return ClientSearch != null && ClientSearch.TotalResults > (pageIndex + 1) * pageSize;
        }

        private void NextPageCommandExecute()
        {
            // SetupCommands gives the command no can-execute predicate, so the button stays
            // enabled. The check is therefore made here, and a message is shown when it fails.
            if (NextPageCommandCanExecute())
            {
                pageIndex++;
                // Goes through the delay rather than LoadClients, so several quick clicks end in a
                // single request for the final page.
                StartSearchWait();
            }
            else
            {
                MessageBox.Show("This is the last page");
            }
        }
        #endregion

        #region PreviousPage

        private RelayCommand _PreviousPageCommand;
        public RelayCommand PreviousPageCommand
        {
            get { return _PreviousPageCommand; }
            set
            {
                _PreviousPageCommand = value;
                RaisePropertyChanged(() => PreviousPageCommand);
            }
        }

        private bool PreviousPageCommandCanExecute()
        {
            // The first page is index 0, so any higher index can step back.
            return pageIndex > 0;
        }

        private void PreviousPageCommandExecute()
        {
            if (PreviousPageCommandCanExecute())
            {
                pageIndex--;
                StartSearchWait();
            }
            else
            {
                MessageBox.Show("This is the first page");
            }
        }
        #endregion

        #region SelectCommand
        private RelayCommand _SelectCommand;
        public RelayCommand SelectCommand
        {
            get { return _SelectCommand; }
            set
            {
                _SelectCommand = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }

        private void SelectCommandExecute()
        {
            // The overlay is shown at start-up, while a load runs and when nothing matched. During
            // those times a click cannot report a selection from stale or empty results.
            if (ShowMessageOverlay)
            {
                return;
            }

            // With no subscriber, nothing happens at all, not even the prompt to pick a client.
            if (ClientSelected != null)
            {
                if (SelectedClient != null)
                {
                    // Passes the ID, active flag and email of the highlighted row to whoever
                    // opened the screen.
                    ClientSelected(this, new ClientSelectedEventArgs(SelectedClient.ClientID, SelectedClient.IsActive, SelectedClient.ClientEmail));
                }
                else
                {
                    ShowMessage("Please select a client");
                }
            }
        }
        #endregion

        public event EventHandler<ClientSelectedEventArgs> ClientSelected;

        private void CloseCommandExecute()
        {
            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }

        public event EventHandler Close;
        #region NewClient

        private RelayCommand _NewClientCommand;
        public RelayCommand NewClientCommand
        {
            get { return _NewClientCommand; }
            set
            {
                _NewClientCommand = value;
                RaisePropertyChanged(() => NewClientCommand);
            }
        }

        private bool NewClientCommandCanExecute()
        {
            // Checks the permission on the static WebFactory.Staff, not on the StaffMember given
            // to this instance.
            return WebFactory.Staff != null && WebFactory.Staff.ClientMaintenancePerm;
        }

        private void NewClientCommandExecute()
        {
            if (NewClientCommandCanExecute())
            {
                if (NewClientWindowFunction != null)
                {
                    // Hands the function this screen's StaffMember, which may be null. A null
                    // result means no client was created and nothing is raised.
                    int? accepted = NewClientWindowFunction(StaffMember);

                    if (accepted != null)
                    {
                        if (ClientSelected != null)
                        {
                            // A newly created client is always reported as active, with an empty
                            // email.
                            ClientSelected(this, new ClientSelectedEventArgs(accepted.Value, true, ""));
                        }
                    }
                }
            }
            else
            {
                ShowMessage("You do not have permission to register new clients");
            }
        }
        #endregion

        /// <summary>
        /// Guards ExportAllCSV so that a second export started during one in progress only shows a
        /// wait message.
        /// </summary>
        private bool _IsExporting;
        public bool IsExporting
        {
            get { return _IsExporting; }
            set
            {
                if (value != IsExporting)
                {
                    _IsExporting = value;
                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }

        #region Export

        private RelayCommand _ExportCommand;
        public RelayCommand ExportCommand
        {
            get { return _ExportCommand; }
            set
            {
                _ExportCommand = value;
                RaisePropertyChanged(() => ExportCommand);
            }
        }

        /// <summary>
        /// Exports the rows in the range of the visible page (same skip, count and search text).
        /// The export URL carries no agent, sub-agent or active-only filter.
        /// </summary>
        private void ExportCommandExecute()
        {
                LoadAllClients(pageSize, SkipNum, SearchString);
        }
        #endregion

        #region ExportAll

        private RelayCommand _ExportAllCommand;
        public RelayCommand ExportAllCommand
        {
            get { return _ExportAllCommand; }
            set
            {
                _ExportAllCommand = value;
                RaisePropertyChanged(() => ExportAllCommand);
            }
        }

        private void ExportAllCommandExecute()
        {
                // Asks for every client of the staff member: no search text, skip 0, and the
                // largest possible count.
                LoadAllClients(int.MaxValue, 0, "");
        }

        private void ExportAllCSV(IEnumerable<ClientExport> exportedList)
        {
            // Does nothing, without a message, when the list is empty or its first entry is null.
            if (exportedList != null && exportedList.Any() && exportedList.First() != null)
            {
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in propgress. " + Environment.NewLine + "Please Wait.");
                }
                else
                {
                    IsExporting = true;

                    SaveFileDialog _SaveDialog = new SaveFileDialog();
                    // The short date's slashes become dashes because '/' is not allowed in a file
                    // name.
                    _SaveDialog.FileName = StaffName + "'s client details " + DateTime.Now.ToShortDateString().ToString().Replace("/", "-");
                    _SaveDialog.Filter = "Comma Seperated Values (.csv)|*.csv";
                    if (_SaveDialog.ShowDialog() == true)
                    {
                        // The dialog has a single filter, so a CSV save reports index 1, which is
                        // 1-based.
                        if (_SaveDialog.FilterIndex == 1)
                        {
                            try
                            {
                                using (StreamWriter sw = new StreamWriter(_SaveDialog.FileName))
                                {
                                    ExportCollectionAsCSV.WriteToFile(sw, exportedList);

                                    IsExporting = false;
                                    // Opens the written file in whatever application the system
                                    // associates with .csv.
                                    System.Diagnostics.Process.Start(_SaveDialog.FileName);
                                }

                            }
                            catch
                            {
                                // Any failure to create, write or open the file lands here, and
                                // the message assumes the file is locked by another program.
                                MessageBox.Show("Cannot export to file '" + _SaveDialog.FileName + "'" + Environment.NewLine + "The file may be open. Please close the file");
                            }
                        }
                    }

                    // Reached on every path through the dialog, including cancel and failure, so
                    // the guard is always released.
                    IsExporting = false;
                }
            }
        }
        #endregion

        #region Next

        private RelayCommand _NextCommand;
        public RelayCommand NextCommand
        {
            get { return _NextCommand; }
            set
            {
                _NextCommand = value;
                RaisePropertyChanged(() => NextCommand);
            }
        }

        private bool NextCommandCanExecute()
        {
            // Next is possible when nothing is selected (it then picks the first row) or when a
            // row follows the selection. With 12 rows, the selection at index 10 gives 12 > 11,
            // which is true; at index 11 it gives 12 > 12, which is false.
            return ClientSearch != null && ClientSearch.Results.Any() && (SelectedClient == null || ClientSearch.Results.Count > ClientSearch.Results.IndexOf(SelectedClient) + 1);
        }

        private void NextCommandExecute()
        {
            if (NextCommandCanExecute())
            {
                if (SelectedClient == null)
                {
                    // With no selection, Next starts at the first row instead of moving.
                    SelectedClient = ClientSearch.Results.First();
                }
                else
                {
                    // IndexOf returns -1 for a client no longer in Results, and index + 1 then
                    // lands on row 0.
                    int index = ClientSearch.Results.IndexOf(SelectedClient);
                    SelectedClient = ClientSearch.Results[index + 1];
                }
            }
        }
        #endregion

        #region Previous

        private RelayCommand _PreviousCommand;
        public RelayCommand PreviousCommand
        {
            get { return _PreviousCommand; }
            set
            {
                _PreviousCommand = value;
                RaisePropertyChanged(() => PreviousCommand);
            }
        }

        private bool PreviousCommandCanExecute()
        {
            // A selection missing from Results gives IndexOf -1, so Previous is refused. A null
            // selection lets Previous pick the first row.
            return ClientSearch != null && ClientSearch.Results.Any() && (SelectedClient == null || ClientSearch.Results.IndexOf(SelectedClient) > 0);
        }

        private void PreviousCommandExecute()
        {
            if (PreviousCommandCanExecute())
            {
                if (SelectedClient == null)
                {
                    // Like Next, Previous with no selection picks the first row.
                    SelectedClient = ClientSearch.Results.First();
                }
                else
                {
                    int index = ClientSearch.Results.IndexOf(SelectedClient);
                    SelectedClient = ClientSearch.Results[index - 1];
                }
            }
        }
        #endregion
        #endregion

        #region ShowActiveOnly
        private bool _ShowActiveOnly = true;
        public bool ShowActiveOnly
        {
            get { return _ShowActiveOnly; }
            set
            {
                if (value != _ShowActiveOnly)
                {
                    _ShowActiveOnly = value;
                    RaisePropertyChanged(() => ShowActiveOnly);
                    // The page is reset before the search starts, so the new filter is applied
                    // from the first page.
                    pageIndex = 0;
                    StartSearchWait();                    
                }
            }
        }
        #endregion

        #region ShowSubAgents
        private bool _ShowSubAgents = false;
        public bool ShowSubAgents
        {
            get { return _ShowSubAgents; }
            set
            {
                if (!Equals(value, ShowSubAgents))
                {
                    if (value != _ShowSubAgents)
                    {
                        _ShowSubAgents = value;
                        RaisePropertyChanged(() => ShowSubAgents);
                        pageIndex = 0;
                        StartSearchWait();
                    }
                }
            }
        }
        #endregion

        #region StaffName
        public string StaffName
        {
            // Used for the export file name. The setter discards any value, so this always
            // reflects StaffMember.
            get { return StaffMember != null ? StaffMember.StaffName : string.Empty; }
            set { }
        }
        #endregion

        #region ShowSearchWatermark
        public bool ShowSearchWatermark
        {
            // The watermark shows only while the box is blank or whitespace and unfocused. The
            // SearchString and SearchFocused setters raise a change for it.
            get { return String.IsNullOrWhiteSpace(SearchString) && !SearchFocused; }
        }
        #endregion

        #region SearchFocused
        private bool _SearchFocused;
        public bool SearchFocused
        {
            get { return _SearchFocused; }
            set
            {
                if (!Equals(value, SearchFocused))
                {
                    _SearchFocused = value;
                    RaisePropertyChanged(() => SearchFocused);
                    RaisePropertyChanged(() => ShowSearchWatermark);
                }
            }
        }
        #endregion
        /// <summary>
        /// The current debounce worker, replaced on each StartSearchWait call. Only the newest one
        /// is allowed to reach LoadClients.
        /// </summary>
        private BackgroundWorker searchBw;

        #region SearchString
        private string _searchString;
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                // string.Equals treats null and an empty string as different, so going from null
                // to "" still starts a search.
                if (!string.Equals(value, SearchString))
                {
                    _searchString = value;
                    RaisePropertyChanged(() => SearchString);
                    RaisePropertyChanged(() => ShowSearchWatermark);

                    // Reset the page index
                    pageIndex = 0;

                    StartSearchWait();
                }
            }
        }

        // Wait for the user to finish typing before we actually poerfom the search
        private void StartSearchWait()
        {
            // CancelAsync only sets a flag. The old worker sees it after its sleep, and its
            // completion handler then returns without loading.
            if (searchBw != null && searchBw.IsBusy)
            {
                searchBw.CancelAsync();
            }

            searchBw = new BackgroundWorker();
            searchBw.WorkerSupportsCancellation = true;
            searchBw.DoWork += (s, e) =>
            {
                // The delay that swallows fast typing. With keys 50 ms apart, each earlier worker
                // is cancelled, and the load runs about 125 ms after the last key.
                System.Threading.Thread.Sleep(125);
                if (((BackgroundWorker)s).CancellationPending)
                {
                    e.Cancel = true;
                }
            };
            // A BackgroundWorker started on the UI thread raises this event back on that thread,
            // so LoadClients and its property changes run there.
            searchBw.RunWorkerCompleted += (s, e) =>
            {
                if (e.Cancelled)
                {
                    return;
                }

                LoadClients();
            };
            searchBw.RunWorkerAsync();
        }
        #endregion

        #region ClientSearch
        private ClientSearch _ClientSearch;
        public ClientSearch ClientSearch
        {
            get { return _ClientSearch; }
            set
            {
                if (!Equals(value, ClientSearch))
                {
                    _ClientSearch = value;
                    RaisePropertyChanged(() => ClientSearch);
                }
            }
        }
        #endregion

        #region SelectedClient
        private ClientInformation _selectedClient;
        public ClientInformation SelectedClient
        {
            get { return _selectedClient; }
            set
            {
                // Only SelectCommand is requeried on a selection change. Next and Previous are
                // not.
                if (!Equals(value, SelectedClient) && value != _selectedClient)
                {
                    _selectedClient = value;
                    RaisePropertyChanged(() => SelectedClient);
                    // Lets bound controls refresh the state of the Select button for the new
                    // selection.
                    Requery(SelectCommand);
                }
            }
        }
        #endregion

        /// <summary>
        /// Kept apart from loadClientWebClient so an export request and a page load do not cancel
        /// each other.
        /// </summary>
        private WebClient loadAllClientsWebClient;

        private void LoadAllClients(int maxClients, int skipClients, string search)
        {
            // Cancel any asychronous actions already in place
            if (loadAllClientsWebClient != null && loadAllClientsWebClient.IsBusy)
            {
                // The cancelled request's handler sees Cancelled and disposes that client without
                // exporting.
                loadAllClientsWebClient.CancelAsync();
            }

            string url;
            if (searchActiveClients)
            {
                url = "api/client/returnSearchClientsByStaff/?searchString=";
            }
            else
            {
                url = "api/client/returnSearchClientsByStaff/?searchString=";
            }

            loadAllClientsWebClient = RalreTra.Shared.WebFactory.ReturnWebClient();
            loadAllClientsWebClient.DownloadStringCompleted += all_clients_wc_DownloadStringCompleted;

            int tmpStaffID = 0;
            if (StaffMember != null)
            {
                tmpStaffID = StaffMember.StaffID;
            }

            // The search text is URL-encoded, and the numbers go in as plain text. For example, an
            // empty search on page 2 with no staff gives skip=24&count=12&staffId=0.
            loadAllClientsWebClient.DownloadStringAsync(WebFactory.BuildUri(url + HttpUtility.UrlEncode(search) + "&skip=" + skipClients.ToString() + "&count=" + maxClients.ToString() + "&staffId=" + tmpStaffID.ToString()));
        }
        private void all_clients_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Ensure wc is cleared off the events and is disposed
            WebClient wc = (WebClient)sender;
            // Unhooked first, so the client holds no reference back to this view model on any path
            // that follows.
            wc.DownloadStringCompleted -= all_clients_wc_DownloadStringCompleted;

            if (e.Cancelled)
            {
                wc.Dispose();
                return;
            }

            if (e.Error == null)
            {
                // The reply is a JSON array of export rows, which is passed on as a list.
                var ClientExportList = JsonConvert.DeserializeObject<IEnumerable<ClientExport>>(e.Result);

                ExportAllCSV(ClientExportList.ToList());
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Reloads the current page after both success and error. This also cancels any page
            // load still in flight.
            LoadClients();
            wc.Dispose();
        }



        private WebClient loadClientWebClient;

        private void LoadClients()
        {
            // Cancel any asychronous actions already in place
            if (loadClientWebClient != null && loadClientWebClient.IsBusy)
            {
                loadClientWebClient.CancelAsync();
            }

            // Set the download message
            Message = "Loading Matches...";
            ShowMessageOverlay = true;

            string url;
            // The only place searchActiveClients changes behaviour: false searches all clients,
            // true searches active ones.
            if (!searchActiveClients)
            {
                url = "api/client/returnSearchClients/?searchString=";
            }
            else
            {
                url = "api/client/returnActiveSearchClients/?searchString=";
            }

            loadClientWebClient = RalreTra.Shared.WebFactory.ReturnWebClient();
            loadClientWebClient.DownloadStringCompleted += clients_wc_DownloadStringCompleted;

            int tmpStaffID = 0;
            if (StaffMember != null)
            {
                tmpStaffID = StaffMember.StaffID;
            }

            int tmpAgentID = 0;
            if (SelectedAgent != null)
            {
                tmpAgentID = SelectedAgent.AgentID;
            }

            // bool.ToString writes "True" or "False" into the query. agentId is 0 when no agent is
            // chosen.
            loadClientWebClient.DownloadStringAsync(WebFactory.BuildUri(url + HttpUtility.UrlEncode(SearchString) + "&skip=" + SkipNum.ToString() + "&count=" + pageSize.ToString() + "&showSubAgents=" + ShowSubAgents.ToString() + "&showActiveOnly=" + ShowActiveOnly.ToString() + "&staffId=" + tmpStaffID.ToString() + "&agentId=" + tmpAgentID.ToString()));
        }
        private void clients_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Ensure wc is cleared off the events and is disposed
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

            if (e.Cancelled)
            {
                wc.Dispose();
                return;
            }

            if (e.Error == null)
            {
                // Replaces the whole result set, including TotalResults, which NextPage uses to
                // decide whether another page exists.
                ClientSearch = JsonConvert.DeserializeObject<ClientSearch>(e.Result);

                if (ClientSearch.Results.Any())
                {
                    // A non-empty result auto-selects its first row and removes the overlay, so
                    // Select works at once.
                    SelectedClient = ClientSearch.Results.First();
                    ShowMessageOverlay = false;
                }
                else
                {
                    // With no matches, the selection is cleared and the overlay stays up with a
                    // message, which keeps Select blocked.
                    SelectedClient = null;
                    Message = "No Matches Found";
                    ShowMessageOverlay = true;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        #region Agent
        #region Agent Members

        private ObservableCollection<AgentTree> _Agents;
        #endregion

        #region Public Properties

        /// <summary>
        /// Called only by the constructor that takes no staff member. The request names no staff or
        /// agent.
        /// </summary>
        public void LoadAgentsTreeWithSubmissionCount()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_AgentsTreeWithSubmissionCount_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/AgentsTreeWithClientCount/"));
        }

        private void wc_AgentsTreeWithSubmissionCount_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_AgentsTreeWithSubmissionCount_DownloadStringCompleted;

            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    // The previous agent's ID is remembered so the same node can be reselected in
                    // the rebuilt tree.
                    int? selagentID;
                    selagentID = null;

                    if (SelectedAgent != null)
                    {
                        selagentID = SelectedAgent.AgentID;
                    }

                    IEnumerable<AgentTree> agents = JsonConvert.DeserializeObject<IEnumerable<AgentTree>>(e.Result);

                    if (agents != null)
                    {
                        // Replaced as a whole new collection, so the view rebinds to it through
                        // the property change.
                        Agents = new ObservableCollection<AgentTree>(agents);

                        foreach (var agent in Agents)
                        {
                            // Each root and all its descendants are expanded, and nodes matching
                            // the remembered ID are marked selected.
                            ExpandSelectAgent(agent, selagentID);
                        }

                        // With no agent selected before, the first root node is marked selected
                        // instead.
                        if (!selagentID.HasValue && Agents.Any())
                        {
                            Agents.First().IsSelected = true;
                        }
                    }
                    else
                    {
                        // A null or empty-literal reply clears the tree.
                        Agents = null;
                    }
                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }

            wc.Dispose();
        }

        private void ExpandSelectAgent(AgentTree item, int? AgentID)
        {
            // Every node is expanded whether it matches or not.
            item.IsExpanded = true;
            if (AgentID.HasValue)
            {
                if (item.AgentID == AgentID.Value)
                {
                    item.IsSelected = true;
                }
            }

            // Recurses depth-first through all children. Any node at any depth with the matching
            // ID is marked selected.
            foreach (AgentTree child in item.Children)
            {
                ExpandSelectAgent(child, AgentID);
            }
        }
        #endregion

        #region Properties

        public ObservableCollection<AgentTree> Agents
        {
            get
            {
                return _Agents;
            }

            set
            {
                if (!Equals(value, Agents))
                {
                    _Agents = value;
                    RaisePropertyChanged(() => Agents);
                }
            }
        }

        private AgentTree _SelectedAgent;
        public AgentTree SelectedAgent
        {
            get
            {
                return _SelectedAgent;
            }
            set
            {
                if (!Equals(value, SelectedAgent))
                {
                    _SelectedAgent = value;
                    RaisePropertyChanged(() => SelectedAgent);

                    // Choosing an agent loads right away, without the typing delay, from page 0.
                    // Clearing the agent changes nothing in the results.
                    if(value != null)
                    {
                        pageIndex = 0;
                        LoadClients();
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Overlay
        /// <summary>
        /// Starts true with the initial message, so Select is ignored until the first load returns
        /// at least one match.
        /// </summary>
        private bool _ShowMessageOverlay = true;
        public bool ShowMessageOverlay
        {
            get { return _ShowMessageOverlay; }
            set
            {
                if (!object.Equals(value, ShowMessageOverlay))
                {
                    _ShowMessageOverlay = value;
                    RaisePropertyChanged(() => ShowMessageOverlay);
                }
            }
        }

        private string _Message = "Search for Client";
        public string Message
        {
            get { return _Message; }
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
        /// The WPF calls of this screen, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        /// <summary>
        /// Virtual like ShowMessage, so a subclass can replace the command refresh.
        /// </summary>
        protected virtual void Requery(RelayCommand command) { command.RaiseCanExecuteChanged(); }

        public SearchClientViewModel(bool active)
        {
            // Without a staff member, requests send staffId=0. This constructor also loads the
            // agent tree before the first search.
            searchActiveClients = active;
            SetupCommands();
            LoadAgentsTreeWithSubmissionCount();
            StartSearchWait();
        }

        public SearchClientViewModel(bool active, Staff staff)
        {
            searchActiveClients = active;
            // Stores the staff member before the first search so its ID goes into the first
            // request. This constructor does not load the agent tree.
            StaffMember = staff;

            SetupCommands();
            StartSearchWait();
        }

        #region Commands
        /// <summary>
        /// Each command gets only an execute delegate. The CanExecute methods are called inside the
        /// execute methods, not by the commands.
        /// </summary>
        private void SetupCommands()
        {
            SelectCommand = new RelayCommand(SelectCommandExecute);
            NewClientCommand = new RelayCommand(NewClientCommandExecute);
            PreviousCommand = new RelayCommand(PreviousCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            ExportCommand = new RelayCommand(ExportCommandExecute);
            ExportAllCommand = new RelayCommand(ExportAllCommandExecute);
            PreviousPageCommand = new RelayCommand(PreviousPageCommandExecute);
            NextPageCommand = new RelayCommand(NextPageCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);

        }
        #endregion

        protected override void DoDispose(bool disposing)
        {
            // Disposes four of the commands and the debounce worker. The web clients are disposed
            // by their own completion handlers.
            if (disposing)
            {
                if (NewClientCommand != null)
                {
                    NewClientCommand.Dispose();
                }

                if (PreviousCommand != null)
                {
                    PreviousCommand.Dispose();
                }

                if (SelectCommand != null)
                {
                    SelectCommand.Dispose();
                }

                if (NextCommand != null)
                {
                    NextCommand.Dispose();
                }

                if (searchBw != null)
                {
                    searchBw.Dispose();
                }
            }
        }
    }
}
