/*
 * Runs a screen that lists mark-up audit samples whose client still has to be notified, grouped
 * under a tree of agents. Construction loads the agent tree from the web API. Choosing an agent
 * resets PageIndex to 0 and requests one page of samples, and the reply fills AuditDetails and
 * preselects its first row. The paging commands move PageIndex and reload, turning it and the
 * fixed page size into $skip and $top. The client-contacted command asks for confirmation, calls
 * the notification endpoint and reloads the current page on success. Each request takes a fresh
 * WebClient from WebFactory, and its completion handler disposes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using MarkupWindowLibrary;
using Newtonsoft.Json;
using NorvoVio.Models;
using NorvoVio.TestSubmissionWindows;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AgentSampleAuditToNotifyViewModel : ViewModelBase
    {
        #region Private member
        #region Paging
        /// <summary>
        /// Zero-based page number; multiplied by pageSize it gives the $skip offset sent to the
        /// server.
        /// </summary>
        private int _pageIndex;
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                // Notifications fire only on a real change, and IsFirstPage is raised too because
                // it is computed from PageIndex.
                if (value != PageIndex)
                {
                    _pageIndex = value;
                    RaisePropertyChanged(() => PageIndex);
                    RaisePropertyChanged(() => IsFirstPage);
                }
            }
        }
        public bool IsFirstPage { get { return PageIndex <= 0; } }
        /// <summary>
        /// Rows to skip for the current page, for example page 2 with 14 rows per page gives 28.
        /// </summary>
        private int SkipNum { get { return PageIndex * pageSize; } }
        /// <summary>
        /// Rows requested per page, sent as $top.
        /// </summary>
        private int pageSize = 14;
        #endregion Paging

        /// <summary>
        /// Starts true so the overlay and its initial message show until a page with results
        /// arrives.
        /// </summary>
        private bool _ShowMessageOverlay = true;
        #endregion

        /// <summary>
        /// Commands are registered before the agent tree request starts.
        /// </summary>
        public AgentSampleAuditToNotifyViewModel()
        {
            SetupCommands();
            LoadAgents();
        }

        #region COmmands
        private void SetupCommands()
        {
            SetupCommand(() => PreviousPageCommand);
            SetupCommand(() => NextPageCommand);
            SetupCommand(() => CloseCommand);
            SetupCommand(() => OpenMarkupCommand);
            SetupCommand(() => OpenSampleCommand);
            SetupCommand(() => ClientContactedCommand);
        }

        #region Previous Page Command
        public RelayCommand PreviousPageCommand { get; set; }
        private void PreviousPageCommandExecute()
        {
            // Already on the first page: clamp to zero and skip the reload.
            if (PageIndex <= 0)
            {
                PageIndex = 0;
                return;
            }
            PageIndex--;
            LoadAudits();
        }
        #endregion Previous Page Command
        #region Next Page Command
        public RelayCommand NextPageCommand { get; set; }
        private void NextPageCommandExecute()
        {
            // Moves forward only when the last loaded page reported more results; with no page
            // loaded yet nothing happens.
            if (AuditDetails == null || !AuditDetails.MoreResults) return;
            PageIndex++;
            LoadAudits();
        }
        #endregion Next Page Command

        public RelayCommand CloseCommand { get; set; }
        public event EventHandler Close;
        private void CloseCommandExecute()
        {
            if (Close != null) Close(this, EventArgs.Empty);
        }

        public RelayCommand OpenMarkupCommand { get; set; }
        private void OpenMarkupCommandExecute()
        {
            // Each row command needs a selected row for its SampleId, so it stops with a prompt
            // when nothing is selected.
            if (SelectedAuditSample == null)
            {
                MessageBox.Show("Please select an Audit Sample");
                return;
            }
            var win = new MarkupWindow(SelectedAuditSample.SampleId, true, false);
            // Gives the markup window a delegate that builds a new comments window each time it is
            // invoked.
            win.SampleCommentsWindow = () => new NorvoVio.Markup.ViewSampleCommentsWindow();
            // Modal, so this method returns only after the window is closed.
            win.ShowDialog();
        }

        public RelayCommand OpenSampleCommand { get; set; }
        private void OpenSampleCommandExecute()
        {
            if (SelectedAuditSample == null)
            {
                MessageBox.Show("Please select an Audit Sample");
                return;
            }
            var win = new EditSampleWindow(true);
            win.LoadExistingSample(SelectedAuditSample.SampleId);
            win.ShowDialog();
        }

        public RelayCommand ClientContactedCommand { get; set; }
        private void ClientContactedCommandExecute()
        {
            if (SelectedAuditSample == null)
            {
                MessageBox.Show("Please select an Audit Sample");
                return;
            }
            var confirmClientContacted = System.Windows.MessageBox.Show("Please confirm you have contacted the client", "Client Notified",
                 MessageBoxButton.YesNo);

            // Only a Yes answer records the notification; No leaves the audit as it is.
            if (confirmClientContacted == MessageBoxResult.Yes)
            {
                RecordClientContacted();
            }
        }
        /// <summary>
        /// Sends the selected sample's id to the notification endpoint asynchronously; the outcome
        /// is handled in the completion handler below.
        /// </summary>
        private void RecordClientContacted()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_RecordClientContacted_DownloadStringCompleted;
            var fullUrl = WebFactory.BuildUri("api/MarkupAudit/AuditNotificationComplete/{0}", SelectedAuditSample.SampleId);
            wc.DownloadStringAsync(fullUrl);
        }
        /// <summary>
        /// On success it confirms to the user and reloads the current page so the list reflects the
        /// change; errors go to the shared web error handler instead.
        /// </summary>
        private void wc_RecordClientContacted_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_LoadAgentsTreeWithAuditToNotifyCount_DownloadStringCompleted;
            if (e.Error != null) { WebErrorHelper.ProcessWebError(e.Error); }
            else
            {
                MessageBox.Show("Audit has been marked as Client Notified");
                LoadAudits();
            }
            // Disposed on both paths, since each request creates its own client.
            wc.Dispose();
        }

        #endregion Commands

        private void LoadAgents()
        {
            LoadAgentsTreeWithAuditToNotifyCount();
        }

        /// <summary>
        /// Public so the tree can be refreshed from outside; in the designer it returns at once so
        /// no web call is made.
        /// </summary>
        public void LoadAgentsTreeWithAuditToNotifyCount()
        {
            if (DesignMode.InDesignMode) return;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_LoadAgentsTreeWithAuditToNotifyCount_DownloadStringCompleted;
            var fullUrl = WebFactory.BuildUri("api/MarkupAudit/AgentsTreeWithAuditToNotifyCount/");
            wc.DownloadStringAsync(fullUrl);
        }
        private void wc_LoadAgentsTreeWithAuditToNotifyCount_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_LoadAgentsTreeWithAuditToNotifyCount_DownloadStringCompleted;
            // A cancelled request leaves the existing tree as it was.
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    // The selected AgentID is captured before the tree is replaced, so the same
                    // agent can be marked selected among the new node objects.
                    int? selectedAgent = null;
                    if (SelectedAgent != null) selectedAgent = SelectedAgent.AgentID;
                    var result = JsonConvert.DeserializeObject<IEnumerable<AgentTree>>(e.Result);
                    if (result != null)
                    {
                        Agents = new ObservableCollection<AgentTree>(result);
                        foreach (var agentObject in Agents)
                        {
                            ExpandSelectAgent(agentObject, selectedAgent);
                        }
                        // With no earlier selection the first root node is selected.
                        if (!selectedAgent.HasValue && Agents.Any()) Agents.First().IsSelected = true;
                    }
                    else
                    {
                        // A null payload clears the tree.
                        Agents = null;
                    }
                }
                else { WebErrorHelper.ProcessWebError(e.Error); }
            }
            wc.Dispose();
        }
        /// <summary>
        /// Recursive walk that expands every node and selects the one whose AgentID matches; with a
        /// null id only expansion happens. Example: root 1 with child 5 and id 5 expands both and
        /// selects the child.
        /// </summary>
        private void ExpandSelectAgent(AgentTree item, int? AgentID)
        {
            item.IsExpanded = true;
            if (AgentID != null && item.AgentID == AgentID.Value)
            {
                item.IsSelected = true;
            }
            foreach (var subitem in item.Children)
            {
                ExpandSelectAgent(subitem, AgentID);
            }
        }

        #region Properties
        private ObservableCollection<AgentTree> _Agents;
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
                    // Picking an agent restarts at page 0 and fetches its audits; setting null
                    // only raises the change and keeps the last page shown.
                    if (value != null)
                    {
                        PageIndex = 0;
                        LoadAudits();
                    }
                }
            }
        }

        private PagedData<SampleAuditDetailShared> _AuditDetails;
        public PagedData<SampleAuditDetailShared> AuditDetails
        {
            get { return _AuditDetails; }
            set
            {
                if (!Equals(value, AuditDetails))
                {
                    _AuditDetails = value;
                    RaisePropertyChanged(() => AuditDetails);
                }
            }
        }

        /// <summary>
        /// True while loading or when there is nothing to show, with Message giving the reason.
        /// </summary>
        public bool ShowMessageOverlay
        {
            get { return _ShowMessageOverlay; }
            set
            {
                if (value != ShowMessageOverlay)
                {
                    _ShowMessageOverlay = value;
                    RaisePropertyChanged(() => ShowMessageOverlay);
                }
            }
        }

        private string _Message = "Select an Agent";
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

        private SampleAuditDetailShared _SelectedAuditSample;
        public SampleAuditDetailShared SelectedAuditSample
        {
            get { return _SelectedAuditSample; }
            set
            {
                if (value != SelectedAuditSample)
                {
                    _SelectedAuditSample = value; RaisePropertyChanged(() => SelectedAuditSample);
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the paged request, for example agent 7 on page 1 asks for $skip=14&amp;$top=14.
        /// With no agent it clears the results and shows the prompt without calling the server.
        /// </summary>
        private void LoadAudits()
        {
            if (DesignMode.InDesignMode) return;
            ShowMessageOverlay = true;
            if (SelectedAgent == null)
            {
                Message = "Select an Agent";
                AuditDetails = null;
                return;
            }
            Message = "Loading Mark-up Audits To Notify";
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Audits_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(String.Format("api/markupaudit/AgentAuditSamplesToNotify/{0}?$skip={1}&$top={2}",
                SelectedAgent.AgentID, SkipNum, pageSize)));
        }
        private void wc_Audits_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Audits_DownloadStringCompleted;
            if (e.Error != null) { WebErrorHelper.ProcessWebError(e.Error); }
            else
            {
                // Replaces the page even when the payload deserializes to null.
                AuditDetails = JsonConvert.DeserializeObject<PagedData<SampleAuditDetailShared>>(e.Result);
                if (AuditDetails != null)
                {
                    if (AuditDetails.Results.Any())
                    {
                        // Preselects the first row so the row commands have a target straight
                        // away.
                        SelectedAuditSample = AuditDetails.Results.First();
                    }
                    else
                    {
                        // An empty page past the first, for example after the only sample on the
                        // last page was marked notified, steps back one page, which starts another
                        // load.
                        if (PageIndex > 0) PreviousPageCommandExecute();
                    }
                }
            }
            // After an error AuditDetails still holds the previous page, so this test uses that
            // page; the overlay hides only when the total reported is above zero.
            if (AuditDetails != null && AuditDetails.TotalResults > 0) { ShowMessageOverlay = false; }
            else
            {
                Message = "No Mark-up Audits To Notify Found";
            }
            wc.Dispose();
        }

        #region Dispose
        protected override void DoDispose(bool disposing)
        {

        }
        #endregion
    }
}
