/*
 * Lets a user browse a tree of agents fetched from a web API, load the full record of the selected
 * node, edit it with a country picker, and save it back or add a child agent under the selected
 * node. Selecting a tree node starts LoadAgent, whose callback fills two copies from the same
 * JSON: OrigAgent as the baseline and Agent as the editable copy. HasChanges compares the two
 * copies to decide whether Save does anything and whether closing should prompt. Each request gets
 * its own WebClient, whose handler is unhooked in its callback. IsSaving blocks a second save
 * while one is running, and _closeSave, set by CloseSave, makes a successful save raise CloseView.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using MessageBox = System.Windows.MessageBox;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class AgentViewModel : ViewModelBase
    {
        /// <summary>
        /// True from the moment SaveAgent starts an upload until its callback runs. SaveAgent and
        /// CloseSave both refuse to proceed while it is set.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _AgentICDCommand;
        private RelayCommand _NewCommand;
        private RelayCommand _SaveCommand;

        private ObservableCollection<Country> _Countries;
        private Country _SelectedCountry;

        private ObservableCollection<AgentTree> _Agents;
        private AgentTree _SelectedAgent;
        /// <summary>
        /// Editable copy bound to the view. SelectedCountry writes into it, and the save callback
        /// replaces it with the server's reply.
        /// </summary>
        private Agent _Agent;
        /// <summary>
        /// Baseline built from the same JSON as _Agent, so that HasChanges can tell whether the
        /// user edited anything.
        /// </summary>
        private Agent _OrigAgent;
        /// <summary>
        /// Set by CloseSave so that a successful save also closes the view; the save callback
        /// clears it whatever the outcome.
        /// </summary>
        public bool _closeSave;
        public event EventHandler CloseView;

        public AgentViewModel()
        {
            // LoadAgents and LoadCountries only start downloads and return at once, so the agent
            // tree and the country list arrive later in their callbacks, in either order.
            SetupCommands();
            LoadAgents();
            LoadCountries();
        }

        private void SetupCommands()
        {
            NewCommand = new RelayCommand(NewCommandExecute);
            SaveCommand = new RelayCommand(SaveCommandExecute);
            AgentICDCommand = new RelayCommand(AgentICDCommandExecute);
        }

        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value == IsSaving)
                    return;

                _IsSaving = value;
                RaisePropertyChanged(() => IsSaving);
            }
        }

        #region Commands

        #region AgentICDCommand

        public RelayCommand AgentICDCommand
        {
            get { return _AgentICDCommand; }
            set
            {
                _AgentICDCommand = value;
                RaisePropertyChanged(() => AgentICDCommand);
            }
        }

        private bool AgentICDCommandCanExecute()
        {
            return Agent != null;
        }

        private void AgentICDCommandExecute()
        {
            if (Agent == null)
            {
                return;
            }

            // Opens a modal window for the current agent's ID; ShowDialog blocks until that window
            // closes.
            var window = new TableMaintenanceWindows.EditAgentICDRecordWindow(Agent.AgentID);
            window.ShowDialog();
        }

        #endregion

        #region NewCommand

        public RelayCommand NewCommand
        {
            get { return _NewCommand; }
            set
            {
                _NewCommand = value;
                RaisePropertyChanged(() => NewCommand);
            }
        }

        private bool NewCommandCanExecute()
        {
            return SelectedAgent != null;
        }

        private void NewCommandExecute()
        {
            // The command is built without a CanExecute delegate, so the check and its message
            // happen here.
            if (!NewCommandCanExecute())
            {
                MessageBox.Show("Please select a Agent to add a new sub-Agent to.");
                return;
            }
            // The new agent takes the selected node's TreeKey as its ParentKey, and the selected
            // node stays the parent when the new agent is saved.
            var parentKey = SelectedAgent.TreeKey;

            // Both copies start as identical empty agents, so HasChanges reports nothing until the
            // user edits a field. The save callback then sees a new AgentID and adds a child node.
            OrigAgent = new Agent();
            OrigAgent.ParentKey = parentKey;

            Agent = new Agent();
            Agent.ParentKey = parentKey;
        }

        #endregion

        #region SaveCommand

        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        private bool SaveCommandCanExecute()
        {
            // Requires a selected node even for a new agent, because the save callback attaches
            // new agents to SelectedAgent.
            return SelectedAgent != null && HasChanges();
        }

        private void SaveCommandExecute()
        {
            if (SaveCommandCanExecute())
            {
                SaveAgent();
                return;
            }

            // Both failure cases show the same message.
            if (SelectedAgent == null)
            {
                MessageBox.Show("No changes were detected");
            }

            else if (!HasChanges())
            {
                MessageBox.Show("No changes were detected");
            }
        }
        #endregion

        #endregion

        private void LoadCountries()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Countries_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ReturnActiveCountries/"));
        }

        private void wc_Countries_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Countries_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The Countries setter may insert a null entry into this list before storing it.
                Countries = JsonConvert.DeserializeObject<ObservableCollection<Country>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadAgents()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Agents_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AgentsTree/"));
        }

        private void wc_Agents_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient) sender;
            wc.DownloadStringCompleted -= wc_Agents_DownloadStringCompleted;

            if (e.Error == null)
            {
                var items = JsonConvert.DeserializeObject<ObservableCollection<AgentTree>>(e.Result);
                Agents = items;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadAgent()
        {
            // Clearing the tree selection also clears the edited agent.
            if (SelectedAgent == null)
            {
                Agent = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Agent_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Agent/" + SelectedAgent.AgentID));
        }

        private void wc_Agent_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Agent_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The same string is deserialized twice to get two separate objects, so edits to
                // Agent leave OrigAgent untouched.
                OrigAgent = JsonConvert.DeserializeObject<Agent>(e.Result);
                Agent = JsonConvert.DeserializeObject<Agent>(e.Result);

                var countryId = Agent.CountryID;

                // If Countries is still null because its download has not finished,
                // SelectedCountry is left as it is.
                if (Countries != null && Countries.Any())
                {
                    if (countryId > 0)
                    {
                        // Null entries are skipped because the list can hold the placeholder null
                        // inserted by the Countries setter.
                        var country = Countries.Where(v => v != null && v.CountryID == countryId);

                        // For example, with CountryID 7 and a country 7 in the list, that country
                        // is selected. With CountryID 0, or with no match, the first entry is
                        // chosen, which may be the null placeholder. When it is a real country,
                        // its setter writes that ID into Agent, so Agent then differs from
                        // OrigAgent.
                        SelectedCountry = country.Any() ? country.First() : Countries.First();
                    }
                    else
                    {
                        SelectedCountry = Countries.First();
                    }
                }
                else if (Countries != null)
                {
                    // -1 marks that the loaded country list was empty. Before the list arrives the
                    // agent keeps its CountryID.
                    Agent.CountryID = -1;
                    return;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void SaveAgent()
        {
            if (Agent == null)
            {
                return;
            }

            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the upload starts, so a second click while it runs only shows the wait
            // message.
            IsSaving = true;

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += wc_saveAgent_UploadStringCompleted;
            // Posts the whole Agent as JSON to one endpoint for both new and existing agents. The
            // reply is read as the stored agent.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/UpdateAgent/"), JsonConvert.SerializeObject(Agent));
        }

        private void wc_saveAgent_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first, so saving is possible again even when the request failed.
            IsSaving = false;

            var wc = (WebClient) sender;
            wc.UploadStringCompleted -= wc_saveAgent_UploadStringCompleted;

            if (e.Error == null)
            {
                Agent = JsonConvert.DeserializeObject<Agent>(e.Result);

                // When the reply has HasErrors set, OrigAgent stays as it was. The edits then
                // still count as changes, and neither the success message nor a close follows.
                if (!Agent.HasErrors)
                {
                    OrigAgent = JsonConvert.DeserializeObject<Agent>(e.Result);

                    if (SelectedAgent != null)
                    {
                        // A matching ID means an existing agent was updated, so only the node's
                        // name is refreshed. Otherwise the reply is a new agent, which becomes a
                        // child of the selected node; that node is expanded and the new node is
                        // marked selected.
                        if (SelectedAgent.AgentID == Agent.AgentID)
                        {
                            SelectedAgent.Name = Agent.Name;
                        }
                        else
                        {
                            var newItem = new AgentTree()
                            {
                                AgentID = Agent.AgentID,
                                TreeKey = Agent.TreeKey,
                                Name = Agent.Name,
                                Country = Agent.Country,
                                PostalCode = Agent.PostalCode
                            };
                            SelectedAgent.Children.Add(newItem);
                            SelectedAgent.IsExpanded = true;
                            newItem.IsSelected = true;
                        }
                    }
                    MessageBox.Show("Agent Saved Successfully");

                    // The view closes only when CloseSave started this save and the server
                    // returned no errors.
                    if (_closeSave)
                    {
                        if (CloseView != null)
                            CloseView(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
            // Reset on every path that reaches here, so a later plain Save does not close the
            // view.
            _closeSave = false;
        }

        #region Public Properties

        public ObservableCollection<Country> Countries
        {
            get { return _Countries; }
            set
            {
                if (Equals(value, Countries)) 
                    return;

                // Inserts a single null before the first country whose SortOrder has no value,
                // then stops. For example, [A(1), B(2), C(none), D(none)] becomes [A, B, null, C,
                // D]. The incoming collection itself is changed.
                for (int i = 0; i < value.Count; i++)
                {
                    if (!value.ElementAt(i).SortOrder.HasValue)
                    {
                        value.Insert(i, null);
                        break;
                    }
                }
                _Countries = value;
                RaisePropertyChanged(() => Countries);
            }
        }

        public Country SelectedCountry
        {
            get { return _SelectedCountry; }
            set
            {
                if (Equals(value, SelectedCountry)) 
                    return;

                _SelectedCountry = value;
                RaisePropertyChanged(() => SelectedCountry);

                if (value != null)
                {
                    // A real selection copies its ID into the edited agent; a null selection
                    // leaves Agent.CountryID as it was.
                    Agent.CountryID = value.CountryID;
                }
            }
        }

        public ObservableCollection<AgentTree> Agents
        {
            get { return _Agents; }
            set
            {
                if (Equals(value, Agents)) 
                    return;

                _Agents = value;
                RaisePropertyChanged(() => Agents);
            }
        }

        public AgentTree SelectedAgent
        {
            get { return _SelectedAgent; }
            set
            {
                if (Equals(value, SelectedAgent)) 
                    return;

                _SelectedAgent = value;
                RaisePropertyChanged(() => SelectedAgent);

                // Every change of selection starts a fetch, and Agent is replaced only when that
                // response arrives.
                LoadAgent();
            }
        }

        public Agent Agent
        {
            get { return _Agent; }
            set
            {
                if (Equals(value, Agent))
                    return;

                _Agent = value;
                RaisePropertyChanged(() => Agent);
            }
        }

        public Agent OrigAgent
        {
            get { return _OrigAgent; }
            set
            {
                if (Equals(value, OrigAgent))
                    return;

                _OrigAgent = value;
                RaisePropertyChanged(() => OrigAgent);
            }
        }

        /// <summary>
        /// Returns true when the view may close at once, and false when it must stay open: a save
        /// is running, the user chose Yes (a successful save then raises CloseView), or the prompt
        /// was dismissed.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            // Set before the change check, so the flag stays set even when this returns true with
            // nothing to save.
            _closeSave = true;

            if (!HasChanges())
            {
                return true;
            }

            var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == System.Windows.MessageBoxResult.No)
                return true;

            // Any result other than Yes or No cancels the close.
            if (result == System.Windows.MessageBoxResult.Yes)
                SaveAgent();
            else
                _closeSave = false;

            return false;
        }

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigAgent, Agent);
        }
        #endregion

        #region Dispose
        #region DoDisponse
        /// <summary>
        /// Disposes the New and Save commands when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                NewCommand.Dispose();
                SaveCommand.Dispose();
            }
        }
        #endregion
        #endregion
    }
}
