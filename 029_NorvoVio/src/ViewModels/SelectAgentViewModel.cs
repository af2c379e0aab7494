/*
 * Loads an agent tree from a web endpoint when the view model is built and exposes it as Agents.
 * It raises AgentSelected with an agent's ID in two cases: when the user runs SelectCommand with
 * an agent selected, or automatically when the download returns a single agent with no children.
 * The download runs on a WebClient kept in a field. LoadingAgents is set for the whole request and
 * blocks a second load until the completion handler clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Misc;
using RalreTra.ViewModels;
using RalreTra.Shared;
using System.Windows;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using RalreTra.Misc;
using RalreTra.ViewModels;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class SelectAgentViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// The download is asynchronous, so Agents stays null after construction until
        /// wc_Agents_DownloadStringCompleted runs.
        /// </summary>
        public SelectAgentViewModel()
        {
            SetupCommands();
            LoadAgents();
        }

        #endregion

        #region Commands

        private void SetupCommands()
        {
            // Only the execute delegate is passed, so the selection check runs inside
            // SelectCommandExecute, which shows a message instead of doing nothing.
            SelectCommand = new RelayCommand(SelectCommandExecute);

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

        private bool SelectCommandCanExecute()
        {
            return SelectedAgent != null;
        }

        private void SelectCommandExecute()
        {
            // The chosen node's AgentID is what subscribers receive, not the node itself.
            if (SelectCommandCanExecute())
            {
                LoadingAgent = false;
                AgentSelected(this, new AgentSelectedEventArgs(SelectedAgent.AgentID));
            }
            else ShowMessage("Please select a Agent");
        }

        /// <summary>
        /// Raised from SelectCommand, or from the download handler when the tree holds exactly one
        /// childless agent.
        /// </summary>
        public event EventHandler<AgentSelectedEventArgs> AgentSelected;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        #endregion

        #region Properties

        private bool _loadingAgents;

        public bool LoadingAgents
        {
            get { return _loadingAgents; }
            set
            {
                if (value == LoadingAgents)
                    return;
                _loadingAgents = value;
                RaisePropertyChanged(() => LoadingAgents);
            }
        }

        private void LoadAgents()
        {
            // A call made while a download is pending is dropped with a message, not queued.
            if (LoadingAgents)
            {
                ShowMessage("Loading Agents. " + Environment.NewLine + "Please wait.");
                return;
            }

            // ReSharper disable once UseNullPropagation
            if (wcAgents != null && wcAgents.IsBusy)
            {
                // A cancelled client still reaches its completed handler with Cancelled set, which
                // skips the result but still unhooks and disposes that client.
                wcAgents.CancelAsync();
            }

            LoadingAgents = true;
            // A fresh client is made for each load, and the field keeps it so a later call can
            // test IsBusy.
            wcAgents = WebFactory.ReturnWebClient();
            wcAgents.DownloadStringCompleted += wc_Agents_DownloadStringCompleted;
            wcAgents.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AgentsTree/"));
        }

        private WebClient wcAgents;

        private void wc_Agents_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The flag is cleared first, whatever the outcome, so a later load is never blocked by
            // a finished one.
            LoadingAgents = false;
            var wc = (WebClient)sender;
            // The handler is unhooked before the client is disposed so the view model is not left
            // referenced by it.
            wc.DownloadStringCompleted -= wc_Agents_DownloadStringCompleted;
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    // If the JSON body deserialises to null, Agents is set to null instead of
                    // keeping the old list.
                    var Agents = JsonConvert.DeserializeObject<IEnumerable<AgentTree>>(e.Result);
                    if (Agents != null)
                    {
                        this.Agents = new ObservableCollection<AgentTree>(Agents);
                        // Example: a result with one root agent whose Children is null or empty
                        // selects that agent at once, with no user input. One agent with one
                        // child, or two agents, waits for SelectCommand. Nothing is raised if
                        // there are no subscribers.
                        if (this.Agents != null && this.Agents.Count == 1 &&
                            (this.Agents.First().Children == null ||
                             !this.Agents.First().Children.Any()))
                        {
                            if (AgentSelected != null)
                            {
                                LoadingAgent = false;
                                AgentSelected(this, new AgentSelectedEventArgs(this.Agents.First().AgentID));
                            }
                        }
                    }
                    else this.Agents = null;

                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
            // The client is disposed on every path, including cancelled and failed downloads.
            wc.Dispose();
        }

        private bool _loadingAgent;

        public bool LoadingAgent
        {
            get { return _loadingAgent; }
            set
            {
                if (value == LoadingAgent)
                    return;
                _loadingAgent = value;
                RaisePropertyChanged(() => LoadingAgent);
            }
        }


        /// <summary>
        ///     Gets the Agents.
        ///     The Agents.
        /// </summary>
        private ObservableCollection<AgentTree> _Agents;

        public ObservableCollection<AgentTree> Agents
        {
            get { return _Agents; }
            set
            {
                // For a collection, Equals compares references here, so assigning any new instance
                // counts as a change and notifies.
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

                }
            }
        }



 
        #endregion Properties

        #region Disposable Support

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                SelectCommand.Dispose();
            }
        }


        #endregion Disposable Support

    }
}
