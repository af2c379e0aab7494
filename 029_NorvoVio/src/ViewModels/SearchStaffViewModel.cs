/*
 * Drives a staff lookup screen: it downloads an agent tree once, then fetches one page of staff
 * for the selected agent from a web API, filtered by search text, an active-only flag and a
 * sub-agent flag. Changes to the search text, flags or page number go through a 125 ms background
 * delay that is restarted on every change, so a burst of quick changes usually ends in a single
 * request, while choosing an agent loads at once. Each new staff request cancels the one still in
 * flight, and its completion handler fills StaffSearch, selects the first row and updates the
 * message overlay. Results leave the view model only through the StaffSelected and Close events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Web;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class SearchStaffViewModel : ViewModelBase
    {
        /// <summary>
        /// Zero-based page number; every filter change and every new agent resets it to 0.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// Number of rows the server is asked to skip: with pageSize 12, pageIndex 2 skips 24, so
        /// rows 25 to 36 of the match list come back.
        /// </summary>
        private int SkipNum
        {
            get { return pageIndex * pageSize; }
        }
        /// <summary>
        /// Rows per page; used both in the request and in the next-page check.
        /// </summary>
        private int pageSize = 12;

        /// <summary>
        /// Commands are created before anything can bind to them; LoadAgentsTree starts the tree
        /// download, and StartSearchWait queues a staff load that returns without a request until
        /// an agent is selected.
        /// </summary>
        public SearchStaffViewModel()
        {
            SetupCommands();
            LoadAgentsTree();
            StartSearchWait();
        }

        #region Command
        private void SetupCommands()
        {
            SelectCommand = new RelayCommand(SelectCommandExecute);
            NewStaffCommand = new RelayCommand(NewStaffCommandExecute);
            PreviousCommand = new RelayCommand(PreviousCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            PreviousPageCommand = new RelayCommand(PreviousPageCommandExecute);
            NextPageCommand = new RelayCommand(NextPageCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);
        }

        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }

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
 	        // A further page exists only when the total exceeds everything up to the end of the
 	        // current page: with 30 results, pageIndex 1 ends at 24 so Next is allowed, while
 	        // pageIndex 2 ends at 36 so it is not.
 	        return (StaffSearch != null && StaffSearch.TotalResults > (pageIndex + 1) * pageSize);
        }
        
        private void NextPageCommandExecute()
        {
            if (NextPageCommandCanExecute())
            {
                pageIndex += 1;
                // Paging goes through the same delay as typing, so several quick clicks collapse
                // into one request.
                StartSearchWait();
            }
            else
            {
                MessageBox.Show("This is the last page");
            }
        }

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
 	        return (pageIndex > 0);
        }
        
        private void PreviousPageCommandExecute()
        {
            if (PreviousPageCommandCanExecute())
            {
                pageIndex -= 1;
                StartSearchWait();
            }
            else
            {
                MessageBox.Show("This is the first page");
            }
        }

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
            // The overlay is up while a load runs, when nothing matched, after a failed load and
            // before the first load completes; selecting is ignored in each of these cases.
            if (ShowMessageOverlay)
            {
                return;
            }

            // Without a subscriber nothing happens, not even the prompt.
            if (StaffSelected != null)
            {
                if (SelectedStaff != null && SelectedStaff.StaffID != null)
                {
                    // A lookup row with no StaffID is treated like no selection at all.
                    StaffSelected(this, new StaffSelectedEventArgs(SelectedStaff.StaffID.Value, SelectedStaff.StaffEmail));
                }
                else
                {
                    ShowMessage("Please select a Staff member");
                }
            }
        }

        public event EventHandler<StaffSelectedEventArgs> StaffSelected;

        private RelayCommand _NewStaffCommand;
        public RelayCommand NewStaffCommand
        {
            get { return _NewStaffCommand; }
            set
            {
                _NewStaffCommand = value;
                RaisePropertyChanged(() => NewStaffCommand);
            }
        }

        private bool NewStaffCommandCanExecute()
        {
            // Permission comes from the staff record held by WebFactory; with no record there is
            // no permission.
            return (WebFactory.Staff != null && WebFactory.Staff.StaffMaintenacePerm);
        }

        private void NewStaffCommandExecute()
        {
            if (NewStaffCommandCanExecute())
            {
                SelectAgentWindow selectAgentWindow = new SelectAgentWindow();
                // Two modal dialogs run in sequence: the agent chosen in the first supplies the
                // AgentID for the registration window.
                bool? selectAgentWindowDialogResult = selectAgentWindow.ShowDialog();
                if (selectAgentWindowDialogResult == true && selectAgentWindow.DialogResult == true)
                {

                    var registerStaffWindow = new StaffWindows.RegisterStaffWindow(selectAgentWindow.AgentID);
                    var dialogResult = registerStaffWindow.ShowDialog();
                    //might still be null
                    if (dialogResult == true && registerStaffWindow.DialogResult == true)
                    {
                        // Reloads the current page so the newly registered member can show up.
                        StartSearchWait();
                    }
                }
            }
            else
            {
                MessageBox.Show("You do not have permission to register new Staff");
            }
        }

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
         	// True when there are rows and either nothing is selected or the selection is not the
         	// last row; with 3 rows and index 2 selected, the check is 3 > 3 and fails.
         	return (StaffSearch !=null && StaffSearch.Results.Any() &&(SelectedStaff == null || StaffSearch.Results.Count  > StaffSearch.Results.IndexOf(SelectedStaff)+1));
        }

        private void NextCommandExecute()
        {
            if (NextCommandCanExecute())
            {
                if (SelectedStaff == null)
                {
                    // With no selection, Next starts at the first row.
                    SelectedStaff = StaffSearch.Results.First();
                }
                else
                {
                    // If the selection is not in the current rows, IndexOf gives -1, so the check
                    // above passes and the first row is chosen.
                    int currentIndex = StaffSearch.Results.IndexOf(SelectedStaff);
                    SelectedStaff = StaffSearch.Results[currentIndex + 1];
                }
            }
        }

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
            // With no selection Previous also lands on the first row; otherwise the selection must
            // sit after the first row, so a selection missing from the rows (index -1) does
            // nothing.
            return (StaffSearch != null && StaffSearch.Results.Any() && (SelectedStaff == null || StaffSearch.Results.IndexOf(SelectedStaff) > 0));
        }

        private void PreviousCommandExecute()
        {
            if (PreviousCommandCanExecute())
            {
                if (SelectedStaff == null)
                {
                    SelectedStaff = StaffSearch.Results.First();
                }
                else
                {
                    int currentIndex = StaffSearch.Results.IndexOf(SelectedStaff);
                    SelectedStaff = StaffSearch.Results[currentIndex - 1];
                }
            }
        }

        private void CloseCommandExecute()
        {
            // With no subscriber, Close does nothing.
            if (Close != null)
                Close(this, EventArgs.Empty);
        } 
        public event EventHandler Close;
        #endregion

        #region Properties

        /// <summary>
        /// Starts true, so the first request asks for active staff only.
        /// </summary>
        private bool _ShowActiveOnly = true;
        public bool ShowActiveOnly
        {
            get { return _ShowActiveOnly; }
            set
            {
                if (_ShowActiveOnly != value)
                {
                    _ShowActiveOnly = value;
                    RaisePropertyChanged(() => ShowActiveOnly);
                    // The old page number may lie past the end of the newly filtered results,
                    // hence the return to the first page.
                    pageIndex = 0;
                    StartSearchWait();
                }
            }
        }

        private bool _ShowSubAgents;
        public bool ShowSubAgents
        {
            get { return _ShowSubAgents; }
            set
            {
                if (!Equals(value, ShowSubAgents) && value != ShowSubAgents)
                {
                    _ShowSubAgents = value;
                    RaisePropertyChanged(() => ShowSubAgents);
                    pageIndex = 0;
                    StartSearchWait();
                }
            }
        }

        public bool ShowSearchWatermark
        {
            // The watermark shows only while the box is empty or whitespace and not focused, which
            // is why both SearchFocused and SearchString raise this property as well.
            get { return (String.IsNullOrWhiteSpace(SearchString) && !SearchFocused); }
        }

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

        private string _searchString;
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                if (!String.Equals(value, SearchString))
                {
                    _searchString = value;
                    RaisePropertyChanged(() => SearchString);
                    RaisePropertyChanged(() => ShowSearchWatermark);
                    pageIndex = 0;
                    StartSearchWait();
                }
            }
        }

        /// <summary>
        /// Worker for the current delay; replaced on every call so only the newest one can reach
        /// LoadStaff.
        /// </summary>
        BackgroundWorker searchBw;
        private void StartSearchWait()
        {
            // Cancelling the running delay makes its completion skip the load.
            if (searchBw != null && searchBw.IsBusy)
                searchBw.CancelAsync();
            searchBw = new BackgroundWorker();
            searchBw.WorkerSupportsCancellation = true;
            searchBw.DoWork += (s, e) => 
            {
                // The 125 ms sleep is the debounce window; cancellation is checked only once it
                // ends.
                System.Threading.Thread.Sleep(125);
                if (((BackgroundWorker)s).CancellationPending)
                    e.Cancel = true;
            };
            searchBw.RunWorkerCompleted += (s, e) =>
            {
                // A cancelled delay ends here without a request.
                if (e.Cancelled) return;
                //load the Staff
                LoadStaff();
            };
            searchBw.RunWorkerAsync();
        }

        private StaffSearch _StaffSearch;
        public StaffSearch StaffSearch
        {
            get { return _StaffSearch; }
            set
            {
                if (!Equals(value, StaffSearch))
                {
                    _StaffSearch = value;
                    RaisePropertyChanged(() => StaffSearch);
                }
            }
        }

        private StaffLookup _selectedStaff;
        public StaffLookup SelectedStaff
        {
            get { return _selectedStaff; }
            set
            {
                if (!Equals(value, SelectedStaff) && value != _selectedStaff)
                {
                    _selectedStaff = value;
                    RaisePropertyChanged(() => SelectedStaff);

                    // Selection changes the state of SelectCommand, so its CanExecuteChanged is
                    // raised through Requery.
                    Requery(SelectCommand);
                }
            }
        }

        /// <summary>
        /// The WPF calls of this screen, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void Requery(RelayCommand command) { command.RaiseCanExecuteChanged(); }

        /// <summary>
        /// Overridable like Requery, so the prompt can be replaced where no window is shown.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        private ObservableCollection<AgentTree> _Agents;
        /// <summary>
        /// The tree arrives in wc_AgentsTree_DownloadStringCompleted, which sets Agents.
        /// </summary>
        public void LoadAgentsTree()
        {
            var wc_AgentsTree = WebFactory.ReturnWebClient();
            wc_AgentsTree.DownloadStringCompleted += wc_AgentsTree_DownloadStringCompleted;
            wc_AgentsTree.DownloadStringAsync(WebFactory.BuildUri("api/staff/AgentsTreeWithStaffCount/"));
        }

        private void wc_AgentsTree_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Remove the handler
            var wc = (WebClient)sender;
            // Unhooked first so the client keeps no reference back to this view model.
            wc.DownloadStringCompleted -= wc_AgentsTree_DownloadStringCompleted;

            //Was the call cancelled
            if (!e.Cancelled)
            {
                //Was there an error
                if (e.Error == null)
                {
                    //Store the selectedAgentID before reloading the agent tree
                    int? selectedAgentID = null;
                    // The tree is rebuilt from new objects, so the previous selection is carried
                    // over by AgentID and not by reference.
                    if (SelectedAgent != null)
                    {
                        selectedAgentID = SelectedAgent.AgentID;
                    }

                    //Populate the Agents from the result
                    var agentTreeList = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<AgentTree>>(e.Result);
                    if (agentTreeList != null)
                    {
                        // A new collection replaces the old one, so bindings see one property
                        // change instead of item-by-item updates.
                        Agents = new ObservableCollection<AgentTree>(agentTreeList);
                        foreach (var agentTreeItem in Agents)
                        {
                            ExpandSelectAgent(agentTreeItem, selectedAgentID);
                        }

                        //select the first item if no selectedAgentID was found.
                        if (!selectedAgentID.HasValue && Agents.Any())
                            Agents.First().IsSelected = true;
                    }
                    else
                    {
                        Agents = null;
                    }
                }
                else
                {
                    // On error Agents keeps its previous value.
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
            wc.Dispose();
        }

        /// <summary>
        /// Depth-first walk over the whole tree that expands every node and selects the one whose
        /// AgentID matches; Children is iterated without a null check, so each node needs a
        /// non-null collection.
        /// </summary>
        void ExpandSelectAgent(AgentTree item, int? AgentID)
        {
            item.IsExpanded = true;
            if (AgentID.HasValue && item.AgentID == AgentID.Value)
            {
                item.IsSelected = true;
            }
            foreach (var child in item.Children)
            {
                ExpandSelectAgent(child, AgentID);
            }
        }

        public ObservableCollection<AgentTree> Agents
        {
            get { return _Agents; }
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
            get { return _SelectedAgent; }
            set
            {
                if (!Equals(value, SelectedAgent))
                {
                    _SelectedAgent = value;
                    RaisePropertyChanged(() => SelectedAgent);
                    // Setting null keeps the old results; a real agent loads page 0 at once,
                    // without the delay.
                    if (value != null)
                    {
                        //reset pageIndex
                        pageIndex = 0;
                        LoadStaff();
                    }
                }
            }
        }

        WebClient loadStaffWebClient;
        private void LoadStaff()
        {
            // No agent means nothing to search, which covers the loads queued before the tree has
            // arrived.
            if (SelectedAgent == null) return;

            // The request still in flight is cancelled; its handler sees Cancelled and returns, so
            // late results cannot overwrite newer ones.
            if (loadStaffWebClient != null &&  loadStaffWebClient.IsBusy)
                loadStaffWebClient.CancelAsync();

            // The overlay stays up until results arrive, which also blocks SelectCommandExecute.
            Message = "Loading Matches...";
            ShowMessageOverlay = true;

           loadStaffWebClient = WebFactory.ReturnWebClient();
           loadStaffWebClient.DownloadStringCompleted += staff_wc_DownloadStringCompleted;
            // Only the search text is URL-encoded; for pageIndex 1 the request carries skip 12 and
            // count 12 along with the agent ID and both flags.
            loadStaffWebClient.DownloadStringAsync(WebFactory.BuildUri("api/staff/StaffResults/?searchString={0}&skip={1}&count={2}&agentid={3}&showSubAgents={4}&onlyActive={5}",
                HttpUtility.UrlEncode(SearchString), SkipNum, pageSize, SelectedAgent.AgentID, ShowSubAgents, ShowActiveOnly));
        }

        void staff_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;

            //Remove the handler
            wc.DownloadStringCompleted -= staff_wc_DownloadStringCompleted;

            //Was the call cancelled
            if (e.Cancelled)
            {
                wc.Dispose();
                return;
            }

            //Was there an error
            if (e.Error == null)
            {

                //Populate the Staff from the result
                StaffSearch = Newtonsoft.Json.JsonConvert.DeserializeObject<StaffSearch>(e.Result);
                // The first row is picked at once so Select works right after a search; an empty
                // page shows "No Matches Found" and keeps the overlay up.
                if (StaffSearch.Results.Any())
                {
                    SelectedStaff = StaffSearch.Results.First();
                    ShowMessageOverlay = false;
                }
                else
                {
                    SelectedStaff = null;
                    Message = "No Matches Found";
                    ShowMessageOverlay = true;
                }
            }
            else
            {
                // On error the overlay stays up with "Loading Matches...".
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Starts visible with the initial Message, so the results are covered until the first load
        /// succeeds.
        /// </summary>
        private bool _ShowMessageOverlay = true;
        public bool ShowMessageOverlay
        {
            get { return _ShowMessageOverlay; }
            set
            {
                if (!Equals(value, ShowMessageOverlay))
                {
                    _ShowMessageOverlay = value;
                    RaisePropertyChanged(() => ShowMessageOverlay);
                }
            }
        }

        private string _Message = "Search for Staff";
        public string Message
        {
            get { return _Message; }
            set
            {
                if (!String.Equals(value, Message))
                {
                    _Message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        #endregion


        #region Dispose
        /// <summary>
        /// Disposes the commands listed and the last delay worker; each web client is disposed in
        /// its own completion handler.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                NewStaffCommand.Dispose();
                PreviousCommand.Dispose();
                SelectCommand.Dispose();
                NextCommand.Dispose();
                if (searchBw != null)
                    searchBw.Dispose();
            }

            // get rid of unmanaged resources
        }
        #endregion
    }
}
