/*
 * Runs a screen that lists agents with their audit counts and pages through the chosen agent's
 * mark-up audit samples, optionally including ones already audited. The agent tree loads on
 * construction, again when ViewAuditedSamples changes, and whenever SampleMarkupManager raises
 * AuditClosed. Selecting an agent resets to page 0 and fetches a page, with PageIndex and the
 * fixed page size becoming $skip and $top. Starting an audit hands the selected agent's id to
 * SampleMarkupManager. The AuditClosed handler added in the constructor is removed in DoDispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using MarkupWindowLibrary.Markup;
using Newtonsoft.Json;
using NorvoVio.Models;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AgentSampleAuditViewModel : ViewModelBase
    {
        #region Private member
        #region Paging
        /// <summary>
        /// Zero-based page number that, times pageSize, gives the $skip offset.
        /// </summary>
        private int _pageIndex;
        public int PageIndex
        {
            get { return _pageIndex; }
            set
            {
                if (value != PageIndex)
                {
                    _pageIndex = value;
                    // IsFirstPage is computed from PageIndex, so it is raised alongside it.
                    RaisePropertyChanged(() => PageIndex);
                    RaisePropertyChanged(() => IsFirstPage);
                }
            }
        }
        public bool IsFirstPage { get { return PageIndex <= 0; } }
        /// <summary>
        /// Rows to skip, for example page 3 times 14 gives 42.
        /// </summary>
        private int SkipNum { get { return PageIndex * pageSize; } }
        /// <summary>
        /// Rows requested per page, sent as $top.
        /// </summary>
        private int pageSize = 14;
        #endregion Paging

        /// <summary>
        /// Starts true so the overlay shows until a page with results arrives.
        /// </summary>
        private bool _ShowMessageOverlay = true;
        #endregion

        public AgentSampleAuditViewModel()
        {
            SetupCommands();
            // Subscribed before the first load; DoDispose removes this handler so the manager
            // stops calling back into a disposed model.
            SampleMarkupManager.AuditClosed += SampleMarkupManager_AuditClosed;
            LoadAgents();
        }

        /// <summary>
        /// Reloads the tree after an audit closes so the agent counts reflect the finished audit.
        /// </summary>
        private void SampleMarkupManager_AuditClosed(object sender, EventArgs e)
        {
            LoadAgents();
        }

        #region Commands
        private void SetupCommands()
        {
            // Each command is bound to its execute method here.
            SetupCommand(() => StartAuditCommand, StartAuditCommandExecute);
            SetupCommand(() => PreviousPageCommand, PreviousPageCommandExecute);
            SetupCommand(() => NextPageCommand, NextPageCommandExecute);
            SetupCommand(() => CloseCommand, CloseCommandExecute);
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
            // Moves forward only when the last loaded page reported more results.
            if (AuditDetails == null || !AuditDetails.MoreResults) return;
            PageIndex++;
            LoadAudits();
        }
        #endregion Next Page Command

        public RelayCommand StartAuditCommand { get; set; }
        private void StartAuditCommandExecute()
        {
            if (SelectedAgent == null)
            {
                MessageBox.Show("Please Select an agent to Audit");
                return;
            }
            // The agent id is stored on the manager before retrieval is started, so the retrieval
            // sees the chosen agent.
            SampleMarkupManager.AuditAgentId = SelectedAgent.AgentID;
            SampleMarkupManager.AutoRetrieveSampleAuditMarkup();
        }

        public RelayCommand CloseCommand { get; set; }
        public event EventHandler Close;
        private void CloseCommandExecute()
        {
            if (Close != null) Close(this, EventArgs.Empty);
        }
        #endregion Commands

        private void LoadAgents()
        {
            LoadAgentsTreeWithAuditCount();
        }

        public void LoadAgentsTreeWithAuditCount()
        {
            // In the designer no web call is made.
            if (DesignMode.InDesignMode) return;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_LoadAgentsTreeWithAuditCount_DownloadStringCompleted;
            // The bool is formatted into the query as True or False, so the counts follow the
            // audited-samples toggle.
            var fullUrl = WebFactory.BuildUri(String.Format("api/MarkupAudit/AgentsTreeWithAuditCount/?includeAudited={0}", ViewAuditedSamples));
            wc.DownloadStringAsync(fullUrl);
        }
        private void wc_LoadAgentsTreeWithAuditCount_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_LoadAgentsTreeWithAuditCount_DownloadStringCompleted;
            // A cancelled request leaves the existing tree untouched.
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    // The selected AgentID is captured before the tree is replaced so that agent
                    // can be marked selected again in the new nodes.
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
                        Agents = null;
                    }
                }
                else { WebErrorHelper.ProcessWebError(e.Error); }
            }
            wc.Dispose();
        }
        /// <summary>
        /// Recursively expands every node and selects the one whose AgentID matches; a null id only
        /// expands.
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
                    // A non-null agent restarts at page 0 and fetches its audits; null only raises
                    // the change.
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

        private bool _ViewAuditedSamples;
        public bool ViewAuditedSamples
        {
            get { return _ViewAuditedSamples; }
            set
            {
                if (value != ViewAuditedSamples)
                {
                    _ViewAuditedSamples = value;
                    RaisePropertyChanged(() => ViewAuditedSamples);
                    // The filter change resets to page 0 and reloads the tree; this setter does
                    // not call LoadAudits itself.
                    PageIndex = 0;
                    LoadAgents();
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
        #endregion

        /// <summary>
        /// Builds the paged request, for example agent 7 on page 0 with audited samples shown asks
        /// for AgentAuditSamples/7?includeAudited=True&amp;$skip=0&amp;$top=14. With no agent it
        /// clears the results and shows the prompt without calling the server.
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
            Message = "Loading Mark-up Audits";
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Audits_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(String.Format("api/markupaudit/AgentAuditSamples/{0}?includeAudited={1}&$skip={2}&$top={3}",
                SelectedAgent.AgentID, ViewAuditedSamples, SkipNum, pageSize)));
        }
        private void wc_Audits_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Audits_DownloadStringCompleted;
            if (e.Error != null) { WebErrorHelper.ProcessWebError(e.Error); }
            else
            {
                // Replaces the page even when the payload deserializes to null; no row is
                // preselected here.
                AuditDetails = JsonConvert.DeserializeObject<PagedData<SampleAuditDetailShared>>(e.Result);
            }
            // After an error AuditDetails keeps the previous page, so this test uses that page;
            // the overlay hides only when the total reported is above zero.
            if (AuditDetails != null && AuditDetails.TotalResults > 0) { ShowMessageOverlay = false; }
            else
            {
                Message = "No Mark-up Audits Found";
            }
            wc.Dispose();
        }

        #region Dispose
        protected override void DoDispose(bool disposing)
        {
            // Detaches the handler added in the constructor.
            SampleMarkupManager.AuditClosed -= SampleMarkupManager_AuditClosed;
        }
        #endregion
    }
}
