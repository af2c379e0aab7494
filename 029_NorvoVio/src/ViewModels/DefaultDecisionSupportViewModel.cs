/*
 * Drives a screen for editing the default decision-support text of one agent, product and animal
 * type combination. The constructor starts the agent and product loads. Choosing an agent clears
 * the product and animal types. Choosing a product once an agent is set loads animal types, and
 * choosing an animal type loads the matching record. Each loaded record is cloned into
 * OrigDecisionSupport, and ChangesDetected compares the two to decide whether to offer a save when
 * the record is replaced or the view closes. CanMakeChanges is false from the start of a lookup or
 * save until a record arrives, and it gates the save command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using RalreTra.ViewModels;
using RalreTra.Controls;
using NorvoVio.Models;
using NorvoVio.Helpers;
using NorvoVio.Data;

namespace NorvoVio.ViewModels
{
    public class DefaultDecisionSupportViewModel : ViewModelBase
    {
        #region CTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public DefaultDecisionSupportViewModel()
        {
            // Both loaders take completion callbacks that assign Agents and Products, so the lists
            // are filled when those callbacks run.
            LoadAgents();
            LoadProducts();

            // create the commands for the view

            SetupCommands();
        }

        #endregion
        #region Commands

        public void SetupCommands()
        {
            SetupCommand<RelayCommand>(() => CloseCommand, CloseCommandExecute);
            SetupCommand<RelayCommand>(() => SaveCommand, SaveCommandExecute);

        }
        #endregion
        #region Public Properties

        public ObservableCollection<AgentTree> Agents
        {
            get { return _Agents; }
            set
            {
                if (!object.Equals(value, Agents))
                {
                    _Agents = value;
                    RaisePropertyChanged(() => Agents);
                }
            }
        }
        private ObservableCollection<AgentTree> _Agents;

        public AgentTree SelectedAgent
        {
            get { return _SelectedAgent; }
            set
            {
                if (!object.Equals(value, SelectedAgent))
                {
                    _SelectedAgent = value;
                    RaisePropertyChanged(() => SelectedAgent);
                    // Clearing the product and animal types forces a fresh product choice, and that
                    // choice reloads animal types for the new agent and product pair.
                    SelectedProduct = null;
                    AnimalTypes = null;
                }
            }
        }
        private AgentTree _SelectedAgent;


        public ObservableCollection<Product> Products
        {
            get { return _Products; }
            set 
            { 
                _Products = value;
                RaisePropertyChanged(() => Products);
            }
        }
        private ObservableCollection<Product> _Products;

        public Product SelectedProduct
        {
            get { return _SelectedProduct; }
            set 
            {
                _SelectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
                // LoadAnimalTypes reads SelectedAgent.AgentID, so animal types load only once an
                // agent has been chosen.
                if (value != null && SelectedAgent != null)
                {
                    LoadAnimalTypes();
                }
            }
        }
        private Product _SelectedProduct;

        public ObservableCollection<AnimalType> AnimalTypes
        {
            get { return _AnimalTypes; }
            set 
            { 
                _AnimalTypes = value;
                RaisePropertyChanged(() => AnimalTypes);
            }
        }
        private ObservableCollection<AnimalType> _AnimalTypes;

        public AnimalType SelectedAnimalType
        {
            get { return _SelectedAnimalType; }
            set
            {
                _SelectedAnimalType = value;
                RaisePropertyChanged(() => SelectedAnimalType);
                if (value != null)
                {
                    LoadDecisionSupport();
                }
            }
        }
        private AnimalType _SelectedAnimalType;

        public DefaultDecisionSupport DecisionSupport
        {
            get { return _DecisionSupport; }
            set 
            {
                // Prompting before the assignment means ChangesDetected and any save still see the
                // outgoing record and its baseline. A Yes therefore saves the record being left,
                // not the incoming one.
                if(!object.Equals(value, _DecisionSupport))
                {
                    OfferSavePrompt();
                    _DecisionSupport = value;
                    RaisePropertyChanged(() => DecisionSupport);
                   
                }
            }
        }
        private DefaultDecisionSupport _DecisionSupport;
        /// <summary>
        /// Clone of the record as last loaded or saved. ChangesDetected compares it against
        /// DecisionSupport.
        /// </summary>
        private DefaultDecisionSupport OrigDecisionSupport;

        public bool CanMakeChanges
        {
            get { return _CanMakeChanges; }
            set 
            {
                _CanMakeChanges = value;
                RaisePropertyChanged(() => CanMakeChanges);
            }
        }
        private bool _CanMakeChanges;

        private void OfferSavePrompt()
        {
            if (ChangesDetected())
            {
                if (ConfirmationPromptWindow.Show("Save Changes", "Would you like to save changes?") == MessageBoxResult.Yes)
                {
                    // Passing null means nothing extra runs after this save completes.
                    SaveDecisionSupport(null);
                }
            }
        }

        public bool ChangesDetected()
        {
            return ChangeTrackingHelper.HasChanges<DefaultDecisionSupport>(OrigDecisionSupport, DecisionSupport);
        }

        #endregion

        #region Commands
        #region CloseCommand

        public RelayCommand CloseCommand { get; set; }

        private void CloseCommandExecute()
        {
            // Closing returns true only when it has started a save that will call DoClose itself.
            // When there are no changes, or the user answers No, it returns false and the form
            // closes at once, discarding any unsaved edits.
            if (Closing() == false)
            {
                DoClose();   // just close the form
            }
        }
        #endregion
        #region SaveCommand

        public RelayCommand SaveCommand { get; set; }

        private void SaveCommandExecute()
        {
            // Save requests are ignored from the start of a lookup or save until a record is
            // loaded, and before any record has been loaded at all.
            if (CanMakeChanges == true)
            {
                SaveDecisionSupport(null);
            }
        }
        #endregion
        #endregion
        #region Lookups

        private void LoadAgents()
        {
            AgentTreeLoader.LoadAgentTree(LoadAgentTreeComplete);
        }
        private void LoadAgentTreeComplete(IEnumerable<AgentTree> result)
        {
            Agents = new ObservableCollection<AgentTree>(result);
        }
        private void LoadProducts()
        {
            ProductLoader.LoadProducts(LoadProductsComplete);
        }
        private void LoadProductsComplete(IEnumerable<Product> result)
        {
            Products = new ObservableCollection<Product>(result);
        }
        #endregion
        
        private void LoadDecisionSupport()
        {
            CanMakeChanges = false;
            // Editing stays locked until LoadDecisionSupportComplete supplies the record for this
            // product, agent and animal type.
            DefaultDecisionSupportLoader.LoadDefaultDecisionSupport(SelectedProduct.ProductID, SelectedAgent.AgentID, SelectedAnimalType.AnimalTypeID, LoadDecisionSupportComplete);
        }
        private void LoadAnimalTypes()
        {
            // Editing stays disabled from here until a record is loaded for a chosen animal type.
            CanMakeChanges = false;
            AnimalTypeLoader.LoadAnimalTypesByProductAgent(SelectedProduct.ProductID, SelectedAgent.AgentID, LoadAnimalTypesComplete);
        }
        private void LoadAnimalTypesComplete(IEnumerable<AnimalType> result)
        {
            AnimalTypes = new ObservableCollection<AnimalType>(result);
        }

        public void LoadDecisionSupportComplete(DefaultDecisionSupport result)
        {
            // When no record exists for the combination, a blank one keyed to the current
            // selections is used instead. For example, product 5, agent 12 and animal type 3 give
            // a record with those IDs and an empty DecisionText, which can then be edited and
            // saved like any other record.
            if (result == null)
            {
                result = new DefaultDecisionSupport() { ProductId = SelectedProduct.ProductID, AgentId = SelectedAgent.AgentID, AnimalTypeId = SelectedAnimalType.AnimalTypeID, DecisionText = "" };
            }
            // Assigning through the property runs OfferSavePrompt for the record being replaced.
            // The baseline must be replaced after this line, or the prompt would compare the old
            // record against the new baseline.
            DecisionSupport = result;
            // A clone rather than the same reference, so edits made to DecisionSupport do not also
            // change the baseline.
            OrigDecisionSupport = ChangeTrackingHelper.Clone(result);
            CanMakeChanges = true;
        }

        private void SaveDecisionSupport(Action continueWith)
        {
            CanMakeChanges = false;
            // Wraps the completion so the continuation passed in travels with this particular
            // save: DoClose when closing, null otherwise.
            Action<DefaultDecisionSupport> d = (result) => 
            {
                SaveDecisionSupportComplete(result, continueWith); 
            };
            // When called from OfferSavePrompt, DecisionSupport still holds the outgoing record,
            // because the setter has not yet assigned the new one.
            DefaultDecisionSupportLoader.UpdateDefaultDecisionSupport(DecisionSupport, d);
        }
        private void SaveDecisionSupportComplete(DefaultDecisionSupport result, Action continueWith) 
        {
            // Only the record still on screen takes the saved copy; a record loaded meanwhile keeps
            // its own data and baseline.
            if (DecisionSupport == null || (result.ProductId == DecisionSupport.ProductId && result.AgentId == DecisionSupport.AgentId && result.AnimalTypeId == DecisionSupport.AnimalTypeId))
            {
                OrigDecisionSupport = ChangeTrackingHelper.Clone(result);
                // Writes the field directly, skipping the setter, so no save prompt runs and no
                // property change is raised for the returned object.
                _DecisionSupport = result;
            }
            CanMakeChanges = true;
            MessageBox.Show("Changes Saved");
            if (continueWith != null)
            {
                // The continuation runs only after the "Changes Saved" message box has been
                // dismissed.
                continueWith();
            }
        }
        #region Close 

        public event EventHandler CloseView;

        private void DoClose()
        {
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Closing

        public bool Closing()
        {
            if (ChangesDetected() == true)
            {
                if (ConfirmationPromptWindow.Show("Save Changes", "Would you like to save your changes before closing?") == MessageBoxResult.Yes)
                {
                    // DoClose is passed as the continuation, so the view closes only after this
                    // save completes.
                    SaveDecisionSupport(DoClose);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
