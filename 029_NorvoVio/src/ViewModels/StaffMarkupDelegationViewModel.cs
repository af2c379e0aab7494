#region **** USINGS ****
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using NorvoVio.Data;
using NorvoVio.Helpers;
using NorvoVio.Models;


using RalreTra.ViewModels;
using System.Windows;
using RalreTra.Controls;
#endregion

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// View Model for staff markup delegation
    /// </summary>
    public class StaffMarkupDelegationViewModel : ViewModelBase
    {

        #region **** VARIABLES ****
        /// <summary>
        /// AgentId tree for staff markup 
        /// </summary>
        private ObservableCollection<AgentTree> _StaffAgents;

        /// <summary>
        /// Agent tree for product markup
        /// </summary>
        private ObservableCollection<AgentTree> _ProductAgents;

        /// <summary>
        /// Selected agent from staff markup tree
        /// </summary>
        private AgentTree _SelectedStaffAgent;

        /// <summary>
        /// Selected agent from product markup
        /// </summary>
        private AgentTree _SelectedProductAgent;

        /// <summary>
        /// Integer to show how many delegates/filters there are (no selected ones just number)
        /// </summary>
        private int _OtherAgentDelegates;

        /// <summary>
        /// Selected staff member
        /// </summary>
        private Staff _SelectedStaff;

        /// <summary>
        /// List of staff for selected agent (staff making changes)
        /// </summary>
        private ObservableCollection<Staff> _AgentStaff;

        /// <summary>
        /// List of products in system
        /// </summary>
        private ObservableCollection<Product> _Products;

        /// <summary>
        ///List of filters/delegations for selected staff members
        /// </summary>
        private ObservableCollection<StaffMarkupDelegation> _MarkupDelegations;

        /// <summary>
        ///List of filters/delegations (selected or unselected) for binding with checkboxes)
        /// </summary>
        private ObservableCollection<CheckboxItem> _MarkupDelegationSelections;

        /// <summary>
        ///Original Selections(=MarkupDelegationSelections at start) to compare to any subsequent changes
        /// </summary>
        private ObservableCollection<CheckboxItem> OriginalMarkupDelegateSelections;

        /// <summary>
        /// Boolean to say whether changes can be made yet or not (show user something is loading)
        /// </summary>
        private bool _CanMakeChanges;
        #endregion

        #region **** CONSTRUCTOR ****
        /// <summary>
        /// Initializes a new instance of the <see cref="StaffMarkupDelegationViewModel"/> class.
        /// </summary>
        public StaffMarkupDelegationViewModel()
        {
            // Both loads finish through callbacks. Products are expected to arrive before any
            // delegation load, which needs them.
            LoadAgents();
            LoadProducts();
            
            SetupCommands();
        }
        #endregion

        #region **** COMMANDS ****
        /// <summary>
        /// Define Commands used in this View Model
        /// </summary>
        public void SetupCommands()
        {
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            SetupCommand(() => SaveCommand, SaveCommandExecute);
        }
        #endregion

        #region **** PROPERTIES ****
        /// <summary>
        /// Agent Tree for staff markup
        /// </summary>
        public ObservableCollection<AgentTree> StaffAgents
        {
            get
            {
                return _StaffAgents;
            }
            set
            {
                // The collection is compared by reference, so assigning the same instance raises
                // no notification.
                if (!Equals(value, StaffAgents))
                {
                    _StaffAgents = value;
                    RaisePropertyChanged(() => StaffAgents);
                }
            }
        }

        /// <summary>
        /// Agent Tree for product markup
        /// </summary>
        public ObservableCollection<AgentTree> ProductAgents
        {
            get
            {
                return _ProductAgents;
            }
            set
            {
                if (!Equals(value, ProductAgents))
                {
                    _ProductAgents = value;
                    RaisePropertyChanged(() => ProductAgents);
                }
            }
        }
        /// <summary>
        /// Selected Staff markup Agent from treeview
        /// </summary>
        public AgentTree SelectedStaffAgent
        {
            get
            {
                return _SelectedStaffAgent;
            }
            set
            {
                if (!Equals(value, SelectedStaffAgent))
                {
                    _SelectedStaffAgent = value;
                    RaisePropertyChanged(() => SelectedStaffAgent);
                    if (value != null)
                    {
                        LoadAgentStaff();
                    }
                    // LoadAgentStaff has already cleared SelectedStaff once, and that clear offers
                    // the save prompt. Its reload sets CanMakeChanges to false, so this second
                    // clear does not prompt again.
                    SelectedStaff = null;
                }
            }
        }

        /// <summary>
        /// Selected Product markup Agent from treeview
        /// </summary>
        public AgentTree SelectedProductAgent
        {
            get
            {
                return _SelectedProductAgent;
            }
            set
            {
                if (!Equals(value, SelectedProductAgent))
                {
                    // Prompt before assigning, so a save uses the staff member and agent the ticks
                    // were made for. SaveMarkupDelegation reads both IDs straight away, before the
                    // new value is stored.
                    OfferSavePrompt();
                    _SelectedProductAgent = value;
                    RaisePropertyChanged(() => SelectedProductAgent);
                    LoadStaffMarkupDelegations();
                }
            }
        }

        /// <summary>
        /// Property to determine how many filters/delegates are in system (not selected count)
        /// </summary>
        public int OtherAgentDelegates
        {
            get
            {
                return _OtherAgentDelegates;
            }
            set
            {
                _OtherAgentDelegates = value;
                RaisePropertyChanged(() => OtherAgentDelegates);
                // AllDelegatesShown is derived from this count, so it is notified as well.
                RaisePropertyChanged(() => AllDelegatesShown);
            }
        }

        /// <summary>
        /// Value is true if there are delegates/filters for agents not found in the tree
        /// </summary>
        public bool AllDelegatesShown
        {
            get
            {
                return OtherAgentDelegates > 0;
            }
        }

        /// <summary>
        /// Property to indicate the selected staff
        /// </summary>
        public Staff SelectedStaff
        {
            get
            {
                return _SelectedStaff;
            }
            set
            {
                // There is no equality check here. Every assignment, including null over null,
                // offers the prompt and reloads.
                OfferSavePrompt();
                _SelectedStaff = value;
                RaisePropertyChanged(() => SelectedStaff);
                LoadStaffMarkupDelegations();
                LoadAgentIDsWithDelegatesForStaff();
            }
        }

        /// <summary>
        /// Staff found for selected Staff Agent
        /// </summary>
        public ObservableCollection<Staff> AgentStaff
        {
            get
            {
                return _AgentStaff;
            }
            set
            {
                // Replacing the staff list always clears the selected staff, which offers the save
                // prompt and clears the delegation view.
                _AgentStaff = value;
                RaisePropertyChanged(() => AgentStaff);
                SelectedStaff = null;
            }
        }

        /// <summary>
        /// List of all available products
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get
            {
                return _Products;
            }
            set
            {
                _Products = value;
                RaisePropertyChanged(() => Products);
            }
        }

        /// <summary>
        /// List of markup delegations for Agent/Staffmember combination
        /// </summary>
        public ObservableCollection<StaffMarkupDelegation> MarkupDelegations
        {
            get
            {
                return _MarkupDelegations;
            }
            set
            {
                _MarkupDelegations = value;
                RaisePropertyChanged(() => MarkupDelegations);
                // Rebuilding the checkboxes also resets the baseline, so after a load or save
                // ChangesDetected starts out false.
                MarkupDelegationSelections = LoadDelegationsSelected();
            }
        }

        /// <summary>
        /// List of Markup delegations for binding to ListBox (all availables with those already added existing as selected
        /// </summary>
        public ObservableCollection<CheckboxItem> MarkupDelegationSelections
        {
            get
            {
                return _MarkupDelegationSelections;
            }
            set
            {
                _MarkupDelegationSelections = value;
                RaisePropertyChanged(() => MarkupDelegationSelections);
                // Editing is re-enabled only once a non-null selection list is in place.
                if (value != null) CanMakeChanges = true;

            }
        }

        /// <summary>
        /// Indicator that data findings has completed and user is allowed to wait for findings to load (STops user messin)
        /// </summary>
        public bool CanMakeChanges
        {
            get
            {
                return _CanMakeChanges;
            }
            set
            {
                _CanMakeChanges = value;
                RaisePropertyChanged(() => CanMakeChanges);
            }
        }

        /// <summary>
        /// Method to see if it is appropriate to query for a save of current staff member
        /// </summary>
        private void OfferSavePrompt()
        {
            // Only prompt when CanMakeChanges is true. While a load or save is running, the
            // checkbox list does not yet match the selection, so there is nothing valid to save.
            if (ChangesDetected() && CanMakeChanges)
            {
                if (ConfirmationPromptWindow.Show("Save Changes",
                    string.Format("Would you like to save changes to the current Agent?")) == MessageBoxResult.Yes)
                {
                    // No continuation is passed; the selection change goes ahead while the save
                    // runs.
                    SaveMarkupDelegation(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Method to see if changes occurred since original load of staff
        /// </summary>
        /// <returns></returns>
        public bool ChangesDetected()
        {
            return ChangeTrackingHelper.HasChanges<IEnumerable<CheckboxItem>>(OriginalMarkupDelegateSelections, MarkupDelegationSelections);
        }

        #region **** CLOSE COMMAND ****
        /// <summary>
        /// Close Window Command
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// Close the Window
        /// </summary>
        private void CloseCommandExecute()
        {
            // Close straight away only when no save was started by Closing.
            if(!Closing())DoClose();
        }
        #endregion

        #region **** SAVE COMMAND ****
        /// <summary>
        /// Save Command (user triggered)
        /// </summary>
        public RelayCommand SaveCommand { get; set; }

        /// <summary>
        /// Save Command (user triggered, no continue operation)
        /// </summary>
        private void SaveCommandExecute()
        {
            SaveMarkupDelegation(null);
        }
        #endregion



        #region **** DATA HANDLING ****
        /// <summary>
        /// Execute command to load list of agents
        /// </summary>
        private void LoadAgents()
        {
            AgentTreeLoader.LoadAgentTree(LoadAgentTreeComplete);
        }

        /// <summary>
        /// Fill both agent trees (product tree is a separate copy of the staff tree)
        /// </summary>
        /// <param name="result">Agent tree found</param>
        private void LoadAgentTreeComplete(IEnumerable<AgentTree> result)
        {
            StaffAgents = new ObservableCollection<AgentTree>(result);
            // The product tree is a deep copy made by a JSON round trip, so the Count flags set on
            // product tree nodes never change the nodes shown in the staff tree.
            var productAgents = JsonConvert.DeserializeObject<IEnumerable<AgentTree>>(JsonConvert.SerializeObject(result));
            ProductAgents = new ObservableCollection<AgentTree>(productAgents);
        }

        /// <summary>
        /// Execute command to load staff associated to an agent
        /// </summary>
        private void LoadAgentStaff()
        {
            AgentStaff = null;
            SelectedStaff = null;
            // This is asynchronous, so staff appear in LoadAgentStaffComplete. The caller only
            // calls it for a non-null agent.
            StaffLoader.LoadStaffByAgent(SelectedStaffAgent.AgentID, LoadAgentStaffComplete);
        }

        /// <summary>
        /// Update the screen with the staff found for the agent (sorted by name)
        /// </summary>
        /// <param name="result">Staff found</param>
        private void LoadAgentStaffComplete(IEnumerable<Staff> result)
        {
            // Staff are listed in StaffName order.
            AgentStaff = new ObservableCollection<Staff>(result.OrderBy(v => v.StaffName));
        }

        /// <summary>
        /// Execute command to load all available products
        /// </summary>
        private void LoadProducts()
        {
            ProductLoader.LoadProducts(LoadProductsComplete);
        }

        /// <summary>
        /// Update the list of available products
        /// </summary>
        /// <param name="result">Products found</param>
        private void LoadProductsComplete(IEnumerable<Product> result)
        {
            Products = new ObservableCollection<Product>(result);
        }

        /// <summary>
        /// Execute Command to load markup delegations/filters for a staffmember/agent combination
        /// </summary>
        private void LoadStaffMarkupDelegations()
        {
            // Editing is disabled before the null checks. If only one of staff or product agent is
            // picked, it stays off because no selections are rebuilt to turn it back on.
            CanMakeChanges = false;
            if (SelectedStaff != null && SelectedProductAgent != null)
            {
                StaffMarkupDelegationLoader.LoadDelegationsForStaffAgent(SelectedStaff.StaffID, SelectedProductAgent.AgentID, LoadStaffMarkupDelegationsComplete);
            }
        }

        /// <summary>
        /// Retrieve list of agents found to have delegations
        /// </summary>
        private void LoadAgentIDsWithDelegatesForStaff()
        {
            if (SelectedStaff != null)
            {
                IdNumberLoader.LoadAgentIdWithDelegationsForStaffmember(SelectedStaff.StaffID, LoadAgentsWithDelegationsComplete);
            }
        }

        /// <summary>
        /// Command to update the screen with the Staff Markup Delegations found
        /// </summary>
        /// <param name="result"></param>
        private void LoadStaffMarkupDelegationsComplete(IEnumerable<StaffMarkupDelegation> result)
        {
            MarkupDelegations = new ObservableCollection<StaffMarkupDelegation>(result);
        }

        /// <summary>
        /// Found results of agents with delegations
        /// </summary>
        /// <param name="resultObjects">List of agentIds</param>
        private void LoadAgentsWithDelegationsComplete(IEnumerable<object> resultObjects)
        {
            var result = new List<int>();
            foreach (var obj in resultObjects)
            {
                // Each returned object is parsed from its string form; a value that is not an
                // integer throws FormatException.
                result.Add(int.Parse(obj.ToString()));
            }
            // Start with every agent ID returned. CheckAgentTreeId subtracts one for each tree
            // node that matches, so what is left counts the IDs not found in the product tree. For
            // example, 5 IDs with 3 found in the tree leaves 2.
            OtherAgentDelegates = result.Count;
            foreach (AgentTree agent in ProductAgents)
            {
                CheckAgentTreeId(agent, result);
            }
        }

        /// <summary>
        /// Recursive function to set count for agent tree items that have delegates/filters in system
        /// </summary>
        /// <param name="checkTree">AgentTree item to search this and all children for (recursive)</param>
        /// <param name="searchNumbers">List of agentIds with delegates</param>
        private void CheckAgentTreeId(AgentTree checkTree, IEnumerable<int> searchNumbers)
        {
            // Every node is reset to 0 or 1, so flags from the previous staff member are cleared.
            if (searchNumbers.Contains(checkTree.AgentID))
            {
                checkTree.Count = 1;
                // This is decremented once per matching node, not once per ID.
                OtherAgentDelegates--;
            }
            else
            {
                checkTree.Count = 0;
            }
            // Children must be non-null on every node.
            if (checkTree.Children.Any())
            {
                foreach (AgentTree child in checkTree.Children)
                {
                    CheckAgentTreeId(child, searchNumbers);
                }
            }
        }

        /// <summary>
        /// Load the list of Checkboxes based on Filters/Delegates already added and the list of available Products
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<CheckboxItem> LoadDelegationsSelected()
        {
            List<CheckboxItem> selections = new List<CheckboxItem>();
            foreach (Product p in Products)
            {
                // Products must already be loaded when delegations arrive. A product is ticked
                // when any delegation holds its ID.
                selections.Add(new CheckboxItem { ItemId = p.ProductID, ItemName = p.ProductName, Checked = MarkupDelegations.Any(v=>v.ProductId==p.ProductID) });
            }
            // The baseline is a separate copy made by a JSON round trip. Ticking a checkbox
            // changes only the live list, so ChangesDetected can see the difference. Shared
            // instances would always compare as unchanged.
            var originalSelections = JsonConvert.DeserializeObject<List<CheckboxItem>>(JsonConvert.SerializeObject(selections));
            OriginalMarkupDelegateSelections = new ObservableCollection<CheckboxItem>(originalSelections);
            return new ObservableCollection<CheckboxItem>(selections);
        }

        /// <summary>
        /// Execute command to save the staff member's delegations/filters and continue with another operation (if requested)
        /// </summary>
        /// <param name="continueWith">Action to call once complete (null if nothing to do after save)</param>
        private void SaveMarkupDelegation(System.Action continueWith)
        {
            CanMakeChanges = false;
            List<StaffMarkupDelegation> delegations = new List<StaffMarkupDelegation>();
            // This binds the continuation so it runs only after the save callback has finished.
            // The view is refreshed from the saved list only if the selection is still the one
            // that was saved.
            var savedStaff = SelectedStaff;
            var savedAgent = SelectedProductAgent;
            System.Action<List<StaffMarkupDelegation>> complete = (StaffMarkupDelegation) =>
            {
                if (Equals(savedStaff, SelectedStaff) && Equals(savedAgent, SelectedProductAgent)) SaveMarkupDelegationComplete(StaffMarkupDelegation, continueWith);
                else { MessageBox.Show("Changes Saved"); if (continueWith != null) continueWith(); }
            };
            foreach (var cbItem in MarkupDelegationSelections.Where(v => v.Checked))
            {
                // One delegation is made per ticked product, for the current staff member and
                // product agent, each with a SortOrder of 10. SelectedStaff and
                // SelectedProductAgent must be non-null here.
                delegations.Add(new StaffMarkupDelegation { StaffId = SelectedStaff.StaffID, AgentId = SelectedProductAgent.AgentID, ProductId = cbItem.ItemId, SortOrder = 10 });

            }
            if (delegations.Any())
            {
                // This flags the agent in the product tree as holding delegations. A save with no
                // products ticked leaves the flag as it was.
                SelectedProductAgent.Count = 1;
            }
            StaffMarkupDelegationLoader.SaveDelegationsForStaffAgent(delegations, SelectedStaff.StaffID, SelectedProductAgent.AgentID, complete);
        }

        /// <summary>
        /// Command to execute when the save of staff memberd delegation/filters has completed (calls the refresh of the staff list as well
        /// </summary>
        /// <param name="Delegations"></param>
        /// <param name="continueWith">Action to call once complete (null if nothing to do after save)</param>
        private void SaveMarkupDelegationComplete(List<StaffMarkupDelegation> Delegations, System.Action continueWith)
        {
            // The saved list becomes the loaded state. This rebuilds the checkboxes and the
            // baseline, so the same changes are not offered again.
            MarkupDelegations = new ObservableCollection<StaffMarkupDelegation>(Delegations);
            CanMakeChanges = true;
            MessageBox.Show("Changes Saved");
            // A null continuation means the save was a plain user save with nothing to follow.
            if (continueWith != null) continueWith();
        }
        #endregion

        #region **** EVENTS ****
        /// <summary>
        /// Event to close Window
        /// </summary>
        public event System.EventHandler CloseView;

        /// <summary>
        /// Raise Close Event
        /// </summary>
        private void DoClose()
        {
            if (CloseView != null)
            {
                CloseView(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Determine if any changes should be saved before closing
        /// </summary>
        /// <returns></returns>
        public bool Closing()
        {
            if (ChangesDetected() && ConfirmationPromptWindow.Show("Save Changes", "Would you like to save your changes before closing?") == System.Windows.MessageBoxResult.Yes)
            {
                // Closing is deferred: DoClose runs as the continuation after the save completes
                // and the message is dismissed.
                SaveMarkupDelegation(DoClose);
                // True means a save is in progress and will close the view itself.
                return true;
            }
            return false;
        }
        #endregion
    }
}
