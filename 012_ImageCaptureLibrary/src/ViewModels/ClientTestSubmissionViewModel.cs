/*
 * Backs a form for entering one test submission. It holds the TestSubmissionSync record being
 * edited, a cloned baseline used to detect unsaved edits, and lookup lists (animal types,
 * properties, mobs, individuals, breeds, stock classes, drenches, paddocks, stock conditions,
 * years of birth); most of their selected items write an id back into the record. A session starts
 * with NewTestSubmission or LoadSubmission, which set the record and baseline and then call
 * LoadLookups; most loaders read the record's stored id before rebuilding their list and then
 * reselect the matching item or a fallback. Staff users read lookups from SharedSyncData for
 * StaffClientId and map them into the lookup types, while client users read from and write to
 * ClientSyncData.Instance, which also stores new mobs, individuals, drenches, paddocks, breeds and
 * the submission itself. Commands save, sync, move between tabs, add named lookup entries and
 * raise Close or TestSubmissionAdded for the hosting view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using DalbeNia.Web.Models;
using ValvaRex.Validation;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Converters;
using RalreTra.Shared;
using RalreTra.ViewModels;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync;
using BreedLookup = FecpakG2DataSync.Entities.BreedLookup;


namespace ImageCaptureLibrary.ViewModels
{
    /// <summary>
    /// Most property setters here compare the new value with the current one before assigning, so a
    /// binding that pushes back an unchanged value raises no notification and starts no reload of
    /// the lists that depend on it.
    /// </summary>
    public class ClientTestSubmissionViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Only the commands are created here. TestSubmission stays null until NewTestSubmission or
        /// LoadSubmission runs, and the selection setters write into TestSubmission without a null
        /// check, so the view must not push selections before one of those two is called.
        /// </summary>
        public ClientTestSubmissionViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// The order matters. Selecting the animal type loads labels, breeds and stock classes. The
        /// staff branch of LoadDrenches reads SelectedAnimalType, so drenches must load after
        /// animal types. Paddocks are filtered by TestSubmission.PropertyID, so they load after
        /// properties.
        /// </summary>
        private void LoadLookups()
        {
            // LoadAnimalTypes sets SelectedAnimalType, and that setter runs LoadLabels, LoadBreeds
            // and LoadStockClasses in turn, which is why those three have no separate call in this
            // list.
            LoadAnimalTypes();
            LoadProperties();
            // When the restored mob differs from the current selection, the SelectedMob setter
            // applies that mob's last breed and stock class from the lists the animal type has
            // just loaded, when a matching item exists. This can replace the stored BreedID and
            // StockClassID before any later loader runs. On a first open Drenches is still null at
            // this point, so the mob's last drench is skipped and LoadDrenches restores the drench
            // from the record instead.
            LoadMobs();
            LoadDrenches();
            LoadYearOfBirth();
            LoadPaddocks();
            LoadStockConditions();
        }

        /// <summary>
        /// Starts a blank submission for the given animal type. The baseline copy is taken after
        /// the record is final, so HasChanges starts out false.
        /// </summary>
        public void NewTestSubmission(int animalTypeId)
        {
            RaisePropertyChanged(() => MaxDate);

            SelectedTabIndex = 0;
            OrigTestSubmission = new TestSubmissionSync();
            TestSubmission = new TestSubmissionSync();
            // Only the id is written here. The matching SelectedAnimalType is chosen later by
            // LoadAnimalTypes, which falls back to the first type offered when this id is not in
            // the list.
            TestSubmission.AnimalTypeID = animalTypeId;

            // Staff records are only flagged as temporary here. Client records are registered in
            // the local store, which returns the instance to use from then on.
            if (IsStaff)
            {
                // Staff records are not passed to ClientSyncData here, and NextCommandExecute only
                // validates them, so in this class they reach the local store only through
                // SaveTestSubmission.
                TestSubmission.IsTemp = true;
                // The client id is copied only when one is set; otherwise ClientID keeps whatever
                // value a new TestSubmissionSync starts with.
                if (StaffClientId.HasValue)
                    TestSubmission.ClientID = StaffClientId.Value;
            }
            else
            {
                TestSubmission = ClientSyncData.Instance.AddTempTestSubmission(TestSubmission);
            }

            // The baseline is cloned from the record that was actually kept, which for clients is
            // the one returned by AddTempTestSubmission.
            ChangeTrackingHelper.Clone(TestSubmission, OrigTestSubmission);

            // The setters above raised IsSaved before the baseline was cloned, so it is raised
            // again now that the baseline matches the record.
            RaisePropertyChanged(() => IsSaved);

            // Lookups load last because each loader reads the current ids from TestSubmission to
            // restore its selection.
            LoadLookups();
          
        }

        /// <summary>
        /// Each command is built from its Execute method alone. The matching CanExecute helpers are
        /// called inside the Execute methods, which show a message box when input is missing
        /// instead of disabling the button.
        /// </summary>
        private void SetupCommands()
        {
            AddBreedCommand = new RelayCommand(AddBreedCommandExecute);
            SaveCommand = new RelayCommand(SaveCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);
            AddMobCommand = new RelayCommand(AddMobCommandExecute);
            AddIndividualCommand = new RelayCommand(AddIndividualCommandExecute);
            AddDrenchCommand = new RelayCommand(AddDrenchCommandExecute);
            SyncCommand = new RelayCommand(SyncCommandExecute);
            AddPaddockCommand = new RelayCommand(AddPaddockCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            PrevCommand = new RelayCommand(PrevCommandExecute);

            // ClearLastTreatedDateCommand is created through SetupCommand with a property
            // selector, while the other commands are assigned to their properties directly.
            SetupCommand(() => ClearLastTreatedDateCommand, ClearLastTreatedDateCommandExecute);
        }

        public RelayCommand ClearLastTreatedDateCommand { get; set; }

        private void ClearLastTreatedDateCommandExecute()
        {
            // The date goes away through the LastTreated property. Choosing the same mob again
            // does not refill it, because the SelectedMob setter runs only when the selection
            // actually changes; another mob has to be chosen first.
            this.LastTreated = null;
        }

        private bool isSaving;
        /// <summary>
        /// CloseSave reads this flag to refuse closing while a save runs. The setter raises a
        /// notification only when the value actually flips.
        /// </summary>
        public bool IsSaving
        {
            get { return isSaving; }
            set
            {
                if (value != this.IsSaving)
                {
                    isSaving = value;
                    this.RaisePropertyChanged(() => this.IsSaving);
                }

            }
        }

        private bool closeSave;

        /// <summary>
        /// Returns true when the view may close. It returns false while a save is running, after
        /// choosing Yes (the save runs and the view stays open so errors can be seen), and for any
        /// result other than Yes or No.
        /// </summary>
        public bool CloseSave()
        {
            // This check comes first, so a running save blocks closing even when the record has no
            // unsaved edits.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            closeSave = true;

            // When the record still matches its baseline the view may close without any prompt.
            if (!HasChanges)
                return true;

            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
                return true;

            if (result == MessageBoxResult.Yes)
                SaveTestSubmission();

            return false;
        }

        /// <summary>
        /// Worked out again on every read by comparing the live record with the baseline clone. No
        /// change notification is raised for HasChanges itself, so bindings follow it through
        /// IsSaved, which is raised after saves and record swaps.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return ChangeTrackingHelper.HasChanges(OrigTestSubmission, TestSubmission);
            }
        }

        public bool IsSaved
        {
            get
            {
                // A null record, as before the first NewTestSubmission or LoadSubmission, counts
                // as not saved.
                if (TestSubmission == null)
                    return false;

                // A temporary record never counts as saved, even when it has no changes.
                return !HasChanges && !TestSubmission.IsTemp;
            }
        }

        /// <summary>
        /// Decided on each read from WebFactory.Staff, so every staff or client branch below
        /// follows the current login rather than a value captured at construction.
        /// </summary>
        public bool IsStaff { get { return WebFactory.Staff != null; } }

        /// <summary>
        /// Nullable. The staff loaders use StaffClientId.Value, so a staff session needs it set
        /// before any lookups load.
        /// </summary>
        public int? StaffClientId { get { return WebFactory.StaffClientId; } }


        #endregion

        #region CloseCommand

        private RelayCommand closeCommand;

        public RelayCommand CloseCommand
        {
            get { return closeCommand; }
            set
            {
                closeCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private Boolean CloseCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Only raises Close and does not look at HasChanges, so a host that wants the save prompt
        /// has to call CloseSave itself.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseCommandCanExecute())
            {
                if (Close != null)
                    Close(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised by CloseCommand with EventArgs.Empty; whether and how the view closes is left to
        /// the handler.
        /// </summary>
        public event EventHandler Close;

        #endregion

        #region SaveCommand

        private RelayCommand saveCommand;

        public RelayCommand SaveCommand
        {
            get { return saveCommand; }
            set
            {
                if (!Equals(value, SaveCommand))
                {
                    saveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
                }
            }
        }

        /// <summary>
        /// Does nothing while the record matches its baseline, so pressing Save again after a
        /// successful save does not call AddTestSubmission a second time.
        /// </summary>
        private void SaveCommandExecute()
        {
            if (HasChanges)
                SaveTestSubmission();
        }

        /// <summary>
        /// Shared by SaveCommand and the Yes branch of CloseSave. Both callers rely on the returned
        /// record and its HasErrors flag to decide what happens next.
        /// </summary>
        private void SaveTestSubmission()
        {
            // The store returns the instance to keep, along with its validation state.
            TestSubmission = ClientSyncData.Instance.AddTestSubmission(TestSubmission);

            // The baseline is refreshed only on success, so after a failed save HasChanges stays
            // true and the close prompt will ask again.
            if (!TestSubmission.HasErrors)
            {
                ChangeTrackingHelper.Clone(TestSubmission, OrigTestSubmission);
                // Handlers run after the baseline has been refreshed, so a handler that reads
                // HasChanges gets false for the saved record.
                if (TestSubmissionAdded != null)
                    TestSubmissionAdded(this, EventArgs.Empty);
            }
            else
            {
                // Raised again so bindings show the new validation errors on the same instance.
                RaisePropertyChanged(() => TestSubmission);
                
                MessageBox.Show("Please correct the errors");
            }

            // Raised on both paths, because a successful save clears HasChanges and either path
            // may have replaced the record instance.
            RaisePropertyChanged(() => IsSaved);
        }

        /// <summary>
        /// Raised only for saves that pass validation. NextCommandExecute also writes client
        /// records to the store but never raises this event.
        /// </summary>
        public event EventHandler TestSubmissionAdded;

        #endregion
        #region AddMobCommand

        private RelayCommand addMobCommand;

        public RelayCommand AddMobCommand
        {
            get { return addMobCommand; }
            set
            {
                addMobCommand = value;
                RaisePropertyChanged(() => AddMobCommand);
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only names all count as missing.
        /// </summary>
        private Boolean AddMobCommandCanExecute()
        {
            return !String.IsNullOrWhiteSpace(NewMobName);
        }

        private void AddMobCommandExecute()
        {
            if (AddMobCommandCanExecute())
                AddMob();
            else
                MessageBox.Show("Please enter a new Mob Name");
        }

        private void AddMob()
        {
            // The name match ignores case. Entering an existing name selects that mob instead of
            // adding a duplicate.
            var existing = Mobs.Where(v => v.MobName != null && v.MobName.ToLower() == NewMobName.ToLower());

            if (existing.Any())
            {
                // The first match wins. Selecting it goes through the SelectedMob setter, which
                // also fills in that mob's last drench, stock class, breed and treated date.
                SelectedMob = existing.First();
                NewMobName = "";
                return;
            }

            // Only the name is set here; no MobId is assigned by this method.
            var newMob = new MobLookup();
            newMob.MobName = NewMobName;
            // The mob is stored before it is selected, so when SelectedMob writes MobId into the
            // record it uses whatever id the store gave the object, if any.
            ClientSyncData.Instance.AddMob(newMob);
            Mobs.Add(newMob);
            SelectedMob = newMob;
            NewMobName = "";
        }

        #endregion
        #region AddIndividualCommand

        private RelayCommand addIndividualCommand;

        public RelayCommand AddIndividualCommand
        {
            get { return addIndividualCommand; }
            set
            {
                addIndividualCommand = value;
                RaisePropertyChanged(() => AddIndividualCommand);
            }
        }

        private Boolean AddIndividualCommandCanExecute()
        {
            // A MobId of -1 marks the "new mob" entry, which has no stored id for an individual to
            // point to yet.
            return !String.IsNullOrWhiteSpace(NewIndividualName) && SelectedMob != null && SelectedMob.MobId.HasValue && SelectedMob.MobId != -1;
        }

        /// <summary>
        /// The messages follow the order of the CanExecute checks, so a missing mob is reported
        /// before a pending new mob, and both before a missing name.
        /// </summary>
        private void AddIndividualCommandExecute()
        {
            if (AddIndividualCommandCanExecute())
                AddIndividual();
            else if (SelectedMob == null || !SelectedMob.MobId.HasValue)
                MessageBox.Show("Please select a Mob to add an Individual to.");
            else if (SelectedMob.MobId == -1)
                MessageBox.Show("Please finish adding a new Mob before adding an Individual.");
            else
                MessageBox.Show("Please enter a new Individual Name.");
        }

        private void AddIndividual()
        {
            // Individuals are matched without regard to case against the current mob's list only.
            var existing = Individuals.Where(v => v.IndividualName != null && v.IndividualName.ToLower() == NewIndividualName.ToLower());

            if (existing.Any())
            {
                SelectedIndividual = existing.First();
                NewIndividualName = "";
                return;
            }

            var newIndividual = new IndividualLookup();
            newIndividual.IndividualName = NewIndividualName;
            // The new individual is tied to the currently selected mob.
            newIndividual.MobId = SelectedMob.MobId;
            // The individual is stored before it is added and selected, so SelectedIndividual
            // copies into TestSubmission.IndividualID whatever id the store set on the object, if
            // any.
            ClientSyncData.Instance.AddIndividual(newIndividual);

            Individuals.Add(newIndividual);
            SelectedIndividual = newIndividual;
            NewIndividualName = "";
        }

        #endregion
        #region AddDrenchCommand

        private RelayCommand addDrenchCommand;

        public RelayCommand AddDrenchCommand
        {
            get { return addDrenchCommand; }
            set
            {
                addDrenchCommand = value;
                RaisePropertyChanged(() => AddDrenchCommand);
            }
        }

        private Boolean AddDrenchCommandCanExecute()
        {
            return !String.IsNullOrWhiteSpace(NewDrenchUsed);
        }

        private void AddDrenchCommandExecute()
        {
            if (AddDrenchCommandCanExecute())
                AddDrench();
            else
                MessageBox.Show("Please enter a new Drench Name");
        }

        private void AddDrench()
        {
            // Matching ignores case, so an existing drench is reused instead of added again.
            var existing = Drenches.Where(v => v.DrenchName != null && v.DrenchName.ToLower() == NewDrenchUsed.ToLower());

            if (existing.Any())
            {
                // Selecting the existing drench writes its DrenchId into the record through the
                // SelectedDrench setter.
                SelectedDrench = existing.First();
                NewDrenchUsed = "";
                return;
            }

            var newItem = new DrenchLookup();
            newItem.DrenchName = NewDrenchUsed;
            // The drench is stored before it is added to the list and selected, the same order
            // used for mobs and paddocks.
            ClientSyncData.Instance.AddDrench(newItem);
            Drenches.Add(newItem);
            SelectedDrench = newItem;
            NewDrenchUsed = "";
        }

        #endregion
        #region AddPaddockCommand

        private RelayCommand addPaddockCommand;

        public RelayCommand AddPaddockCommand
        {
            get { return addPaddockCommand; }
            set
            {
                addPaddockCommand = value;
                RaisePropertyChanged(() => AddPaddockCommand);
            }
        }

        private Boolean AddPaddockCommandCanExecute()
        {
            return !String.IsNullOrWhiteSpace(NewPaddockName);
        }

        private void AddPaddockCommandExecute()
        {
            if (AddPaddockCommandCanExecute())
                AddPaddock();
            else
                MessageBox.Show("Please enter a new Paddock Name");
        }

        private void AddPaddock()
        {
            // Matching ignores case against paddocks for the current property only.
            var existing = Paddocks.Where(v => v.PaddockName != null && v.PaddockName.ToLower() == NewPaddockName.ToLower());

            if (existing.Any())
            {
                SelectedPaddock = existing.First();
                NewPaddockName = "";
                return;
            }

            var newItem = new PaddockLookup();
            newItem.PaddockName = newPaddockName;
            // The paddock takes the submission's current property, which may be null when no
            // property is selected.
            newItem.PropertyID = TestSubmission.PropertyID;
            // The paddock is stored locally, then added to the visible list and selected, which
            // writes its PaddockID into the record.
            ClientSyncData.Instance.AddPaddock(newItem);
            Paddocks.Add(newItem);
            SelectedPaddock = newItem;
            NewPaddockName = "";
        }

        #endregion

        #region SyncCommand

        private RelayCommand syncCommand;

        public RelayCommand SyncCommand
        {
            get { return syncCommand; }
            set
            {
                syncCommand = value;
                RaisePropertyChanged(() => SyncCommand);
            }
        }

        /// <summary>
        /// Always returns true, so the check in SyncCommandExecute never blocks a sync.
        /// </summary>
        private Boolean SyncCommandCanExecute()
        {
            return true;
        }

        private void SyncCommandExecute()
        {
            if (SyncCommandCanExecute())
            {
                SyncData();
            }
        }

        private void SyncData()
        {
            // After a sync all lookups are reloaded so their selections match the synced data.
            var client = ClientSyncData.Instance;
            
            // The reload below starts only after RunSync returns, so the loaders read the data as
            // left by the sync.
            client.RunSync();

            LoadLookups();
        }
        #endregion

        
        #region NextCommand

        private RelayCommand _NextCommand;

        public RelayCommand NextCommand
        {
            get
            {
                return this._NextCommand;
            }

            set
            {
                this._NextCommand = value;
                RaisePropertyChanged(() => this.NextCommand);
            }
        }

        /// <summary>
        /// Method to invoke when the NextCommand command is executed.
        /// </summary>
        private void NextCommandExecute()
        {
            // Staff records are checked in place and not stored. Client records are written to the
            // local store, which returns the instance to keep, so moving forward also saves client
            // input.
            if (IsStaff)
                ClientSyncData.ValidateTestSubmission(TestSubmission);
            else
            {
                TestSubmission = ClientSyncData.Instance.AddTestSubmission(TestSubmission);
            }

            if (TestSubmission.HasErrors)
            {
                // Raised before the key check, so the error markers appear whether or not the move
                // to the next tab is allowed.
                RaisePropertyChanged(() => this.TestSubmission);

                // Only errors on these four keys stop the move to the next tab. Other errors let
                // the user go on.
                if (TestSubmission.ValidationErrors.Any(v => v.Key == "mobid" || v.Key == "individualid" ||
                    v.Key == "yearofbirth" || v.Key == "datesamplecollected"))
                    return;
            }

            // The index is not checked against the number of tabs here.
            SelectedTabIndex += 1;

            // Raised again after the tab changes, so the bindings on the new tab read the current
            // record and its validation state.
            RaisePropertyChanged(() => this.TestSubmission);
        }
        #endregion

        #region PrevCommand

        private RelayCommand _PrevCommand;

        public RelayCommand PrevCommand
        {
            get
            {
                return this._PrevCommand;
            }

            set
            {
                this._PrevCommand = value;
                RaisePropertyChanged(() => this.PrevCommand);
            }
        }

        /// <summary>
        /// Method to invoke when the PrevCommand command is executed.
        /// </summary>
        private void PrevCommandExecute()
        {
            SelectedTabIndex -= 1;
        }
        #endregion

        #region SelectedTabIndex

        private int _selectedTabIndex;

        /// <summary>
        /// NewTestSubmission resets this to 0, NextCommand adds one and PrevCommand subtracts one;
        /// the setter notifies only when the index actually changes.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (!object.Equals(value, SelectedTabIndex))
                {
                    this._selectedTabIndex = value;
                    RaisePropertyChanged(() => SelectedTabIndex);
                }
            }
        }
        #endregion

        #region AnimalTypeID

        private ObservableCollection<AnimalTypeLookup> animalTypes;

        public ObservableCollection<AnimalTypeLookup> AnimalTypes
        {
            get
            {
                return animalTypes;
            }

            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    this.animalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        private AnimalTypeLookup selectedAnimalType;

        public AnimalTypeLookup SelectedAnimalType
        {
            get { return selectedAnimalType; }
            set
            {
                if (!object.Equals(SelectedAnimalType, value))
                {
                    selectedAnimalType = value;
                    // Changing the animal type reloads labels first, because breeds and stock
                    // classes use the placeholder text those labels set.
                    if (value != null)
                        TestSubmission.AnimalTypeID = value.AnimalTypeId;
                    // The notification goes out before the dependent lists reload. A null value
                    // leaves the record's AnimalTypeID as it was, but clears the labels, breeds
                    // and stock classes.
                    RaisePropertyChanged(() => SelectedAnimalType);

                    LoadLabels();

                    LoadBreeds();

                    LoadStockClasses();
                }
            }
        }
        #endregion

        #region Labels

        private ObservableCollection<LabelLookup> labels;

        /// <summary>
        /// Read by LabelHidden and, through LabelConverter, by UpdatePlaceholderText. It is null
        /// while no animal type is selected.
        /// </summary>
        public ObservableCollection<LabelLookup> Labels
        {
            get
            {
                return labels;
            }

            set
            {
                if (!Object.Equals(value, Labels))
                {
                    this.labels = value;

                    RaisePropertyChanged(() => Labels);
                }
            }
        }
        #endregion
        #region Properties

        public bool HasProperties
        {
            get
            {
                // True only when there is more than one property, so the picker matters only when
                // there is a real choice.
                return this.Properties != null && this.Properties.Count > 1;
            }
        }

        /// <summary>
        /// True only when the selected breed's BreedId is -1. The SelectedBreed setter raises this
        /// after each change.
        /// </summary>
        public bool ShowAddBreed
        {
            get
            {
                if (SelectedBreed != null)
                    return SelectedBreed.BreedId == -1;

                return false;
            }
        }

        /// <summary>
        /// True only for a mob whose MobId is -1, the same id that AddIndividualCommandCanExecute
        /// and LoadIndividuals turn away.
        /// </summary>
        public bool ShowNewMob
        {
            get
            {
                if (SelectedMob != null)
                    return SelectedMob.MobId == -1;

                return false;
            }
        }

        /// <summary>
        /// These placeholder items are reused across reloads and put at index 0 of each list. Their
        /// display text is updated in place by UpdatePlaceholderText.
        /// </summary>
        private FecpakG2DataSync.Entities.BreedLookup SelectBreedItem = new FecpakG2DataSync.Entities.BreedLookup()
        {
            SortFirstOverride = 1
        };

        /// <summary>
        /// No MobId is assigned here. While it has none, selecting this placeholder writes a null
        /// MobID into the record, and LoadIndividuals then sets Individuals to null.
        /// </summary>
        private FecpakG2DataSync.Entities.MobLookup SelectMobItem = new FecpakG2DataSync.Entities.MobLookup();

        private FecpakG2DataSync.Entities.IndividualLookup SelectIndividualItem = new FecpakG2DataSync.Entities.IndividualLookup();

        private FecpakG2DataSync.Entities.StockClassLookup SelectStockClassItem = new FecpakG2DataSync.Entities.StockClassLookup();

        private FecpakG2DataSync.Entities.PaddockLookup SelectPaddockItem = new FecpakG2DataSync.Entities.PaddockLookup();

        private string breedName;

        /// <summary>
        /// Text typed for a new breed. AddClientBreed reads it and then sets it back to an empty
        /// string, whether it selected an existing breed or added a new one.
        /// </summary>
        public string BreedName
        {
            get
            {
                return breedName;
            }

            set
            {
                if (!string.Equals(value, BreedName))
                {
                    this.breedName = value;
                    RaisePropertyChanged(() => BreedName);
                }
            }
        }

        private ObservableCollection<BreedLookup> breeds;

        public ObservableCollection<BreedLookup> Breeds
        {
            get
            {
                return breeds;
            }

            set
            {
                if (!Object.Equals(value, Breeds))
                {
                    this.breeds = value;
                    RaisePropertyChanged(() => Breeds);
                }
            }
        }

        private BreedLookup _selectedBreed;

        public BreedLookup SelectedBreed
        {
            get
            {
                return _selectedBreed;
            }

            set
            {
                if (!Object.Equals(value, SelectedBreed))
                {
                    // The queued revert enters this setter again with the old item. That item's id
                    // is not -2, so no further revert is queued. If the old selection was null,
                    // the revert sets BreedID back to null.
                    if (value != null && value.BreedId == -2)
                    {
                        var oldItem = SelectedBreed;
                        // Choosing an item with BreedId -2 is undone. The old selection is put
                        // back on a later dispatcher pass at Input priority, after the binding
                        // that made the choice has finished. For that short time the -2 item is
                        // the selection and is written to TestSubmission.BreedID.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            SelectedBreed = oldItem;
                        }), DispatcherPriority.Input);

                    }

                    this._selectedBreed = value;
                    if (value != null)
                        TestSubmission.BreedID = value.BreedId;
                    else
                        TestSubmission.BreedID = null;
                    RaisePropertyChanged(() => SelectedBreed);
                    RaisePropertyChanged(() => ShowAddBreed);
                }
            }
        }
        #endregion
        #region Mobs

        private ObservableCollection<MobLookup> mobs;

        /// <summary>
        /// The setter returns early for an equal list, so the IndividualOnly recalculation below
        /// runs only when a different collection is set.
        /// </summary>
        public ObservableCollection<MobLookup> Mobs
        {
            get { return mobs; }
            set
            {
                if (Object.Equals(mobs, value))
                    return;
                mobs = value;
                RaisePropertyChanged(() => Mobs);
                
                // The IndividualOnly state depends on the mob list, so it is worked out again
                // whenever the list is replaced.
                SetupIndividualForMob();
            }
        }

        private MobLookup selectedMob;

        

        public MobLookup SelectedMob
        {
            get
            {
                return this.selectedMob;
            }

            set
            {
                if (!object.Equals(value, SelectedMob))
                {
                    this.selectedMob = value;
                    RaisePropertyChanged(() => this.SelectedMob);
                    RaisePropertyChanged(() => this.ShowNewMob);

                    // Picking a mob fills in its last drench, stock class, breed and treated date.
                    // Each is filled in only when a value exists and, for list items, only when a
                    // matching item is in the loaded list.
                    if (SelectedMob != null)
                    {
                        TestSubmission.MobID = SelectedMob.MobId;

                        if (SelectedMob.LastDrenchID.HasValue && Drenches != null)
                        {
                            // The drench is matched by id against the currently loaded Drenches
                            // list. If the mob's last drench is not in that list, the current
                            // drench selection is kept.
                            var items = Drenches.Where(v => v.DrenchId == SelectedMob.LastDrenchID.Value);
                            if (items.Any())
                                SelectedDrench = items.First();
                        }

                        if (SelectedMob.LastStockClassId.HasValue && StockClasses != null)
                        {
                            var items = StockClasses.Where(v => v.StockClassId == SelectedMob.LastStockClassId.Value);
                            if (items.Any())
                                SelectedStockClass = items.First();
                        }

                        if (SelectedMob.LastBreedId.HasValue && Breeds != null)
                        {
                            var items = Breeds.Where(v => v.BreedId == SelectedMob.LastBreedId.Value);
                            if (items.Any())
                                SelectedBreed = items.First();
                        }

                        // The date is copied only when the mob has one, so a mob without a last
                        // treated date leaves the record's date untouched.
                        if (SelectedMob.LastTreated.HasValue)
                            LastTreated = SelectedMob.LastTreated;
                    }
                    else
                        TestSubmission.MobID = null;

                    // Individuals are reloaded for the new mob before IndividualOnly is worked out
                    // again.
                    LoadIndividuals();
                    SetupIndividualForMob();
                }
            }
        }

        /// <summary>
        /// Has no field of its own: it reads and writes TestSubmission.Last_Treated. Reads return
        /// null and writes are ignored while no record is loaded.
        /// </summary>
        public DateTime? LastTreated
        {
            get
            {
                if (TestSubmission == null)
                    return null;

                return TestSubmission.Last_Treated;
            }
            set
            {
                if (TestSubmission == null)
                    return;

                if (!Object.Equals(value, LastTreated))
                {
                    TestSubmission.Last_Treated = value;
                    RaisePropertyChanged(() => LastTreated);
                }
            }
        }

        private string newMobName;

        public string NewMobName
        {
            get
            {
                return newMobName;
            }

            set
            {
                if (!object.Equals(value, NewMobName))
                {
                    this.newMobName = value;
                    RaisePropertyChanged(() => NewMobName);
                }
            }
        }
        #endregion
        #region Individuals

        private ObservableCollection<IndividualLookup> individuals;

        public ObservableCollection<IndividualLookup> Individuals
        {
            get
            {
                return individuals;
            }

            set
            {
                if (!Object.Equals(value, Individuals))
                {
                    this.individuals = value;
                    RaisePropertyChanged(() => Individuals);

                }
            }
        }

        private IndividualLookup selectedIndividual;

        public IndividualLookup SelectedIndividual
        {
            get { return selectedIndividual; }
            set
            {
                if (!object.Equals(value, SelectedIndividual))
                {
                    selectedIndividual = value;

                    if (value != null)
                        TestSubmission.IndividualID = value.IndividualId;
                    else
                        TestSubmission.IndividualID = null;

                    RaisePropertyChanged(() => SelectedIndividual);
                    RaisePropertyChanged(() => ShowNewIndividual);

                    // The individual's last year of birth is copied only when the "Year of Birth"
                    // label is not hidden for the current animal type.
                    if (SelectedIndividual != null && !LabelHidden("Year of Birth"))

                        if (SelectedIndividual.LastYearOfBirth.HasValue)
                        {
                            // This replaces any year of birth already on the record with the
                            // individual's last known year.
                            TestSubmission.YearOfBirth = SelectedIndividual.LastYearOfBirth.Value;
                        }
                }
            }
        }

        /// <summary>
        /// Matches on OriginalLabelName, not the display text. For example, a label with
        /// OriginalLabelName "Year of Birth", Hide true and the selected type's AnimalTypeID makes
        /// this return true.
        /// </summary>
        private bool LabelHidden(string checkLabel)
        {
            // This needs Labels and SelectedAnimalType to be loaded.
            return Labels.Any(v => String.Equals(v.OriginalLabelName, checkLabel) &&
            v.Hide && v.AnimalTypeID == SelectedAnimalType.AnimalTypeId);
        }

        /// <summary>
        /// True only for an individual whose IndividualId is -1. The SelectedIndividual setter
        /// raises it after each change.
        /// </summary>
        public bool ShowNewIndividual
        {
            get
            {
                if (SelectedIndividual != null)
                    return SelectedIndividual.IndividualId == -1;

                return false;
            }
        }

        private string newIndividualName;

        public string NewIndividualName
        {
            get
            {
                return newIndividualName;
            }

            set
            {
                if (!Object.Equals(value, NewIndividualName))
                {
                    this.newIndividualName = value;
                    RaisePropertyChanged(() => NewIndividualName);
                }
            }
        }
        #endregion
        #region StockClass

        private ObservableCollection<StockClassLookup> stockClasss;

        public ObservableCollection<StockClassLookup> StockClasses
        {
            get
            {
                return stockClasss;
            }

            set
            {
                if (!Object.Equals(value, StockClasses))
                {
                    this.stockClasss = value;
                    RaisePropertyChanged(() => StockClasses);
                }
            }
        }

        private StockClassLookup selectedStockClass;

        /// <summary>
        /// A null selection clears the record's StockClassID; SelectedDrench, by contrast, leaves
        /// DrenchID as it was on null.
        /// </summary>
        public StockClassLookup SelectedStockClass
        {
            get { return selectedStockClass; }
            set
            {
                if (!object.Equals(value, SelectedStockClass))
                {
                    selectedStockClass = value;

                    if (value != null)
                        TestSubmission.StockClassID = value.StockClassId;
                    else
                        TestSubmission.StockClassID = null;

                    RaisePropertyChanged(() => SelectedStockClass);
                }
            }
        }
        #endregion
        #region Test Submission

        private TestSubmissionSync origTestSubmission;

        /// <summary>
        /// ChangeTrackingHelper.Clone fills this object in place without going through the setter,
        /// so after a clone the callers raise IsSaved themselves where they need it.
        /// </summary>
        public TestSubmissionSync OrigTestSubmission
        {
            get
            {
                return origTestSubmission;
            }

            set
            {
                if (!Object.Equals(value, OrigTestSubmission))
                {
                    this.origTestSubmission = value;

                    RaisePropertyChanged(() => OrigTestSubmission);
                    RaisePropertyChanged(() => IsSaved);
                }
            }
        }

        private TestSubmissionSync testSubmission;

        /// <summary>
        /// IsIndividual and StockPerformanceConcern read straight from the record, so they are
        /// raised whenever the instance is replaced, as when AddTestSubmission returns a different
        /// object.
        /// </summary>
        public TestSubmissionSync TestSubmission
        {
            get
            {
                return testSubmission;
            }

            set
            {
                if (!Object.Equals(value, TestSubmission))
                {
                    this.testSubmission = value;

                    RaisePropertyChanged(() => TestSubmission);

                    RaisePropertyChanged(() => IsIndividual);
                    RaisePropertyChanged(() => StockPerformanceConcern);
                    RaisePropertyChanged(() => IsSaved);

                    // A new record can change whether its mob is individual-only.
                    SetupIndividualForMob();
                }
            }
        }
        #endregion
        #region AnimalType

        private AnimalType animalType;

        public AnimalType AnimalType
        {
            get
            {
                return animalType;
            }

            set
            {
                if (!Object.Equals(value, AnimalType))
                {
                    this.animalType = value;
                    RaisePropertyChanged(() => AnimalType);
                }
            }
        }

        #endregion
        #region Breed

        private DalbeNia.Web.Models.BreedLookup breed;

        public DalbeNia.Web.Models.BreedLookup Breed
        {
            get
            {
                return breed;
            }

            set
            {
                if (!Object.Equals(value, Breed))
                {
                    this.breed = value;
                    RaisePropertyChanged(() => Breed);
                }
            }
        }


        #endregion
        #region StockClass

        private StockClassModel stockClass;

        public StockClassModel StockClass
        {
            get
            {
                return stockClass;
            }

            set
            {
                if (!Object.Equals(value, StockClass))
                {
                    this.stockClass = value;
                    RaisePropertyChanged(() => StockClass);
                }
            }
        }

        #endregion

        #region SelectedProperty

        private ObservableCollection<PropertyLookup> properties;

        /// <summary>
        /// HasProperties depends on this list's Count, so the setter raises it together with
        /// Properties.
        /// </summary>
        public ObservableCollection<PropertyLookup> Properties
        {
            get
            {
                return properties;
            }

            set
            {
                if (!Object.Equals(value, this.Properties))
                {
                    this.properties = value;

                    RaisePropertyChanged(() => this.Properties);
                    RaisePropertyChanged(() => HasProperties);
                }
            }
        }

        private PropertyLookup selectedProperty;

        public PropertyLookup SelectedProperty
        {
            get { return selectedProperty; }
            set
            {
                if (!object.Equals(value, SelectedProperty))
                {
                    selectedProperty = value;

                    // A null selection clears PropertyID, and LoadPaddocks then asks the store for
                    // paddocks with a null property id.
                    if (value != null)
                        TestSubmission.PropertyID = value.PropertyID;
                    else
                        TestSubmission.PropertyID = null;

                    RaisePropertyChanged(() => SelectedProperty);

                    // Paddocks depend on the property, so they are reloaded on every property
                    // change.
                    LoadPaddocks();
                }
            }
        }
        #endregion

        #region StockCondition

        private ObservableCollection<StockConditionLookup> _stockConditions;

        public ObservableCollection<StockConditionLookup> StockConditions
        {
            get
            {
                return _stockConditions;
            }

            set
            {
                if (!Object.Equals(value, StockConditions))
                {
                    this._stockConditions = value;

                    RaisePropertyChanged(() => StockConditions);
                }
            }
        }

        private StockConditionLookup selectedStockCondition;

        public StockConditionLookup SelectedStockCondition
        {
            get { return selectedStockCondition; }
            set
            {
                if (!object.Equals(value, SelectedStockCondition))
                {
                    selectedStockCondition = value;

                    if (value != null)
                        TestSubmission.StockConditionID = value.StockConditionID;
                    else
                        TestSubmission.StockConditionID = null;

                    RaisePropertyChanged(() => SelectedStockCondition);
                }
            }
        }
        #endregion
        #region Paddocks

        private ObservableCollection<PaddockLookup> _paddocks;

        public ObservableCollection<PaddockLookup> Paddocks
        {
            get
            {
                return _paddocks;
            }

            set
            {
                if (!Object.Equals(value, Paddocks))
                {
                    this._paddocks = value;

                    RaisePropertyChanged(() => Paddocks);
                }
            }
        }

        private PaddockLookup selectedPaddock;

        public PaddockLookup SelectedPaddock
        {
            get { return selectedPaddock; }
            set
            {
                if (object.Equals(value, SelectedPaddock))
                    return;

                selectedPaddock = value;

                if (value != null)
                    TestSubmission.PaddockID = value.PaddockID;
                else
                    TestSubmission.PaddockID = null;

                RaisePropertyChanged(() => SelectedPaddock);
                RaisePropertyChanged(() => ShowNewPaddock);
            }
        }

        /// <summary>
        /// Client lists get an entry with PaddockID -1, but staff lists do not, so for staff this
        /// stays false unless a loaded paddock itself has id -1.
        /// </summary>
        public bool ShowNewPaddock
        {
            get
            {
                if (SelectedPaddock != null)
                    return SelectedPaddock.PaddockID == -1;

                return false;
            }
        }

        private string newPaddockName;

        public string NewPaddockName
        {
            get
            {
                return newPaddockName;
            }

            set
            {
                if (!Object.Equals(value, NewPaddockName))
                {
                    this.newPaddockName = value;
                    RaisePropertyChanged(() => NewPaddockName);
                }
            }
        }

        /// <summary>
        /// Depends only on the record's free-text Paddock field, not on SelectedPaddock.
        /// Whitespace-only text counts as empty.
        /// </summary>
        public bool ShowPaddockText
        {
            get
            {
                if (TestSubmission == null)
                    return false;

                if (!string.IsNullOrWhiteSpace(TestSubmission.Paddock))
                    return true;

                return false;
            }
        }
        #endregion
        #region Drench

        private ObservableCollection<DrenchLookup> drenches;

        public ObservableCollection<DrenchLookup> Drenches
        {
            get
            {
                return drenches;
            }

            set
            {
                if (!Object.Equals(value, this.drenches))
                {
                    this.drenches = value;

                    RaisePropertyChanged(() => Drenches);
                }
            }
        }

        private DrenchLookup selectedDrench;

        public DrenchLookup SelectedDrench
        {
            get { return selectedDrench; }
            set
            {
                if (!object.Equals(SelectedDrench, value))
                {
                    selectedDrench = value;

                    // A null selection leaves the record's DrenchID unchanged rather than clearing
                    // it.
                    if (value != null)
                        TestSubmission.DrenchID = value.DrenchId;

                    RaisePropertyChanged(() => SelectedDrench);
                    RaisePropertyChanged(() => ShowNewDrench);
                }
            }
        }

        /// <summary>
        /// The staff "N/A" entry has DrenchId -2, not -1, so selecting it does not show the
        /// new-drench input.
        /// </summary>
        public bool ShowNewDrench
        {
            get
            {
                if (SelectedDrench != null && SelectedDrench.DrenchId == -1)
                    return true;

                return false;
            }
        }

        private string newDrenchUsed;

        public string NewDrenchUsed
        {
            get
            {
                return newDrenchUsed;
            }

            set
            {
                if (!object.Equals(NewDrenchUsed, value))
                {
                    this.newDrenchUsed = value;
                }
            }
        }
        #endregion
        #region Year Of Birth

        private ObservableCollection<YearOfBirth> yearsOfBirth;

        public ObservableCollection<YearOfBirth> YearsOfBirth
        {
            get
            {
                return yearsOfBirth;
            }

            set
            {
                if (!Object.Equals(value, yearsOfBirth))
                {
                    this.yearsOfBirth = value;
                    RaisePropertyChanged(() => YearsOfBirth);
                }
            }
        }
        #endregion

        #region Labels

        /// <summary>
        /// Holds the converter's result for "Breed" and is used only to build the breed placeholder
        /// text.
        /// </summary>
        private object BreedLabel;

        /// <summary>
        /// Runs a step that works on WPF types (the placeholders' LabelConverter, the breeds'
        /// grouped view); where WPF does not run (tests under Mono) it may be set to skip them.
        /// </summary>
        public static Action<Action> WpfStep = step => step();

        /// <summary>
        /// The placeholder prompts use each label's display text for the current animal type, for
        /// example "Select {label}...".
        /// </summary>
        private void UpdatePlaceholderText()
        {

            var converter = new LabelConverter();

            // LabelConverter is called directly, with Labels as the value and the label's original
            // name as the parameter. String.Format prints a null argument as empty, so a null
            // result gives "Select ...".
            BreedLabel = converter.Convert(Labels, typeof(string), "Breed", System.Globalization.CultureInfo.CurrentCulture);
            SelectBreedItem.BreedName = String.Format("Select {0}...", BreedLabel);

            SelectMobItem.MobName = String.Format("Select {0}...", converter.Convert(Labels, typeof(string), "Mob Name", System.Globalization.CultureInfo.CurrentCulture));

            SelectIndividualItem.IndividualName = String.Format("Select {0} Name...", converter.Convert(Labels, typeof(string), "Individual", System.Globalization.CultureInfo.CurrentCulture));

            SelectStockClassItem.StockClassName = String.Format("Select {0}...", converter.Convert(Labels, typeof(string), "Stock Class", System.Globalization.CultureInfo.CurrentCulture));

            SelectPaddockItem.PaddockName = String.Format("Select {0} Name...", converter.Convert(Labels, typeof(string), "Paddock", System.Globalization.CultureInfo.CurrentCulture));
        }
#endregion

        #region Load Methods

        #region Load Labels

        private void LoadLabels()
        {
            if (SelectedAnimalType == null)
                Labels = null;
            else
            {
                IList<LabelLookup> labels;

                // Both branches ask for labels by AnimalTypeId; staff labels come from the shared
                // store and client labels from the client store.
                if (IsStaff)
                    labels = SharedSyncData.Instance.ReturnLabelsForAnimalType(SelectedAnimalType.AnimalTypeId).ToList();
                else
                    labels = ClientSyncData.Instance.ReturnLabels(SelectedAnimalType.AnimalTypeId);

                Labels = new ObservableCollection<LabelLookup>(labels);
            }

            // This runs even when Labels is null, so the placeholders are refreshed on every
            // animal type change.
            WpfStep(UpdatePlaceholderText);
        }
        #endregion
        #region Load Breeds

        private void LoadBreeds()
        {
            if (SelectedAnimalType == null)
            {
                // Clearing SelectedBreed also sets TestSubmission.BreedID to null through the
                // setter.
                Breeds = null;
                SelectedBreed = null;
                return;
            }

            // The current id is read before the reload, because selecting items during the reload
            // writes back to TestSubmission.BreedID.
            var currentBreedId = TestSubmission.BreedID;

            List<BreedLookup> items;

            if (IsStaff)
            {
                // Staff breeds are mapped into the client BreedLookup type. IsClientCreated is
                // true when the source breed has a ClientId.
                items = SharedSyncData.Instance.ReturnBreedsByAnimalTypeClient(SelectedAnimalType.AnimalTypeId, StaffClientId.Value)
                        .Select(b => new BreedLookup
                        {
                            AnimalTypeId = b.AnimalTypeId,
                            IsClientCreated = b.ClientId.HasValue,
                            BreedName = b.Name,
                            IsCommon = b.IsCommon,
                            SortOrder = b.SortOrder,
                            BreedId = b.Id,
                        }).ToList();
            }
            else
            {
                items = ClientSyncData.Instance.ReturnBreedsByAnimalType(SelectedAnimalType.AnimalTypeId).ToList();
            }

            Breeds = new ObservableCollection<BreedLookup>(items);

            AddBreedListHeaders();

            // The list always has the header at this point, so the fallback selection is the
            // placeholder item.
            if (Breeds.Any())
            {
                // Example: with a stored BreedID of 7 that is in the list, that breed is selected.
                // With 7 missing, or with no stored id, Breeds.First() is selected, which is the
                // placeholder at index 0, and its BreedId goes into the record.
                if (currentBreedId.HasValue)
                {
                    var matching = Breeds.Where(v => v.BreedId == currentBreedId);

                    if (matching.Any())
                        SelectedBreed = matching.First();
                    else
                        SelectedBreed = Breeds.First();
                }
                else
                    SelectedBreed = Breeds.First();
            }
        }

        public void AddBreedListHeaders()
        {
            // The placeholder header goes in before the view is sorted and grouped, so it shares
            // the same grouping as the real breeds. Each reload builds a new collection, so these
            // group and sort descriptions are added to a fresh default view and do not pile up.
            Breeds.Insert(0,SelectBreedItem);
            WpfStep(GroupBreeds);
        }

        private void GroupBreeds()
        {
            // In WPF the default view of an IList source such as an ObservableCollection is a
            // ListCollectionView, which this cast relies on.
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(Breeds);

            // Breeds are grouped by BreedGroup and ordered by group order, then sort order, then
            // override, then name; each key only breaks ties left by the keys before it.
            view.GroupDescriptions.Add(new PropertyGroupDescription("BreedGroup"));
            view.SortDescriptions.Add(new SortDescription("BreedGroupOrder", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
            // SortFirstOverride is sorted descending, so the placeholder (override 1) comes before
            // breeds that have the same group order and sort order but a lower override.
            view.SortDescriptions.Add(new SortDescription("SortFirstOverride", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("BreedName", ListSortDirection.Ascending));
        }
        #endregion
        #region Load Mobs

        private void LoadMobs()
        {
            // Read before the list is rebuilt, because setting SelectedMob below writes MobID back
            // into the record.
            var currentMobId = TestSubmission.MobID;

            IList<MobLookup> mobs;

            // For staff only the name and id are mapped, so fields such as LastDrenchID and
            // IndividualOnly are not filled in from the shared store.
            if (IsStaff)
                mobs = SharedSyncData.Instance.ReturnMobsByClient(StaffClientId.Value).Select(v => new MobLookup
                {
                    MobName = v.Name,
                    MobId = v.Id,
                }).ToList();
            else
                mobs = ClientSyncData.Instance.ReturnMobs();

            Mobs = new ObservableCollection<MobLookup>(mobs);

            // The placeholder at index 0 becomes the selection when the stored mob id is not in
            // the list.
            Mobs.Insert(0, SelectMobItem);

            // After the placeholder insert the list has at least one item, so this branch is
            // always taken.
            if (Mobs.Any())
            {
                if (currentMobId.HasValue)
                {
                    var matching = Mobs.Where(v => v.MobId == currentMobId);

                    if (matching.Any())
                        SelectedMob = matching.First();
                    else
                        SelectedMob = Mobs.First();
                }
                else
                    SelectedMob = Mobs.First();
            }
        }

        #region Individuals
        private void LoadIndividuals()
        {
            // The placeholder and the "new mob" entry have no individuals to load.
            if (SelectedMob == null || SelectedMob.MobId == null || SelectedMob.MobId == -1)
            {
                Individuals = null;
                return;
            }

            // Read before the rebuild, because selecting an individual writes IndividualID back
            // into the record.
            var currentIndividualId = TestSubmission.IndividualID;

            IList<IndividualLookup> individuals;

            // For staff, the individual's YearOfBirth is kept as LastYearOfBirth, which the
            // SelectedIndividual setter may copy into the record.
            if (IsStaff)
                individuals = SharedSyncData.Instance.ReturnIndividualsByMob(SelectedMob.MobId.Value).Select(v => new IndividualLookup()
                {
                    IndividualId = v.Id,
                    LastYearOfBirth = v.YearOfBirth,
                    MobId = v.MobId,
                    IndividualName = v.Name,
                }).ToList();
            else
                individuals = ClientSyncData.Instance.ReturnIndividualsByMob(SelectedMob.MobId.Value);

            Individuals = new ObservableCollection<IndividualLookup>(individuals);

            // The placeholder at index 0 is the fallback selection.
            Individuals.Insert(0, SelectIndividualItem);

            if (Individuals.Any())
            {
                if (currentIndividualId.HasValue)
                {
                    var matching = Individuals.Where(v => v.IndividualId == currentIndividualId);

                    if (matching.Any())
                        SelectedIndividual = matching.First();
                    else
                        SelectedIndividual = Individuals.First();
                }
                else
                    SelectedIndividual = Individuals.First();
            }
        }
        #endregion
        #region Stock Classes

        private void LoadStockClasses()
        {
            // Returns without changing any lists while no record is loaded.
            if (TestSubmission == null)
                return;

            if (SelectedAnimalType == null)
            {
                StockClasses = null;
                SelectedStockClass = null;
                return;
            }

            var currentStockClassId = TestSubmission.StockClassID;

            IList<StockClassLookup> items;

            if (IsStaff)
            {
                // Staff stock classes are mapped into the client lookup type, keeping name, id and
                // animal type.
                items = SharedSyncData.Instance.ReturnStockClassesByAnimalType(SelectedAnimalType.AnimalTypeId).Select(v => new StockClassLookup()
                {
                    StockClassName = v.Name,
                    StockClassId = v.Id,
                    AnimalTypeID = v.AnimalTypeId,
                }).ToList();
            }

            else
            {
                items = ClientSyncData.Instance.ReturnStockClassesByAnimalType(SelectedAnimalType.AnimalTypeId);
            }


            StockClasses = new ObservableCollection<StockClassLookup>(items);
            // The placeholder is the fallback when the stored stock class does not match.
            StockClasses.Insert(0, SelectStockClassItem);
            if (StockClasses.Any())
            {
                if (currentStockClassId.HasValue)
                {
                    var matching = StockClasses.Where(v => v.StockClassId == currentStockClassId);

                    if (matching.Any())
                        SelectedStockClass = matching.First();
                    else
                        SelectedStockClass = StockClasses.First();
                }
                else
                    SelectedStockClass = StockClasses.First();
            }
        }
        #endregion
        #region AnimalType

        private void LoadAnimalTypes()
        {
            // This id was set by NewTestSubmission or came with the stored record from
            // LoadSubmission.
            var currentAnimalTypeId = TestSubmission.AnimalTypeID;

            IList<AnimalTypeLookup> animalTypes;

            if (IsStaff)
                animalTypes = SharedSyncData.Instance.ClientAnimalTypeLookups(StaffClientId.Value).ToList();
            else
                animalTypes = ClientSyncData.Instance.ReturnAnimalTypes();

            AnimalTypes = new ObservableCollection<AnimalTypeLookup>(animalTypes);

            // With an empty list SelectedAnimalType is not set, so labels, breeds and stock
            // classes are not reloaded.
            if (AnimalTypes.Any())
            {
                // This falls back to the first animal type when the stored id is not found.
                var items = AnimalTypes.Where(v => v.AnimalTypeId == currentAnimalTypeId);

                if (items.Any())
                    SelectedAnimalType = items.First();
                else
                    SelectedAnimalType = AnimalTypes.First();
            }
        }
        #endregion
        #region Drenches

        private void LoadDrenches()
        {
            var currentDrenchId = TestSubmission.DrenchID;

            IList<DrenchLookup> items;
            if (IsStaff)
            {
                // Staff drenches without an id are dropped. An "N/A" entry with id -2 is put at
                // the top.
                items = SharedSyncData.Instance.ReturnDrenchesByAnimalType(SelectedAnimalType.AnimalTypeId).Where(v => v.Id.HasValue).Select(
                    v => new DrenchLookup
                    {
                        DrenchId = v.Id.Value,
                        DrenchName = v.Name,
                    }).ToList();

                items.Insert(0, new DrenchLookup
                {
                    DrenchId = -2,
                    DrenchName = "N/A",
                });
            }
            else
                items = ClientSyncData.Instance.ReturnDrenches();

            Drenches = new ObservableCollection<DrenchLookup>(items);

            // Example for staff: with no stored DrenchID the "N/A" entry at index 0 is selected
            // and -2 is written to DrenchID. For clients the first drench returned by the store is
            // selected instead.
            if (Drenches.Any())
            {
                if (currentDrenchId.HasValue)
                {
                    var matching = Drenches.Where(v => v.DrenchId == currentDrenchId);

                    if (matching.Any())
                        SelectedDrench = matching.First();
                    else
                        SelectedDrench = Drenches.First();
                }
                else
                    SelectedDrench = Drenches.First();
            }
        }
        #endregion
        #region Year Of Birth

        private void LoadYearOfBirth()
        {
            List<YearOfBirth> items = new List<YearOfBirth>();
            items.Add(new YearOfBirth());

            // Uses the local clock's year, so the range moves forward whenever the list is loaded
            // in a later year.
            var currentYear = DateTime.Now.Year;

            // Gives the current year back through ten years earlier, 11 entries in all, after an
            // empty entry at the top. For year Y the list is Y, Y-1, ..., Y-10.
            for (int i = 0; i <= 10; i++)
            {
                items.Add(new YearOfBirth()
                {
                    Year = currentYear - i,
                });
            }

            YearsOfBirth = new ObservableCollection<YearOfBirth>(items);
        }
        #endregion
        #region Breed

        private RelayCommand addBreedCommand;

        public RelayCommand AddBreedCommand
        {
            get { return addBreedCommand; }
            set
            {
                addBreedCommand = value;
                RaisePropertyChanged(() => AddBreedCommand);
            }
        }

        private void AddBreedCommandExecute()
        {
            AddClientBreed();
        }

        private void AddClientBreed()
        {
            if (TestSubmission == null)
                return;

            if (string.IsNullOrWhiteSpace(BreedName))
            {
                MessageBox.Show("Please enter a breed Name.");
                return;
            }

            // The match runs over the whole Breeds list, placeholder included, so typing the
            // placeholder's "Select ..." text selects the placeholder.
            var existing = Breeds.Where(v => v.BreedName != null && v.BreedName.ToLower() == BreedName.ToLower());

            if (existing.Any())
            {
                SelectedBreed = existing.First();
                BreedName = "";
                return;
            }

            var newItem = new BreedLookup();
            // Needs SelectedAnimalType set; the new breed belongs to the currently selected type.
            newItem.AnimalTypeId = SelectedAnimalType.AnimalTypeId;
            newItem.BreedName = BreedName;
            newItem.IsClientCreated = true;
            // No BreedId is set here. After the store call the item is appended to the collection,
            // and the grouped view, where GroupBreeds has run, places it by its sort keys.
            ClientSyncData.Instance.AddBreed(newItem);
            Breeds.Add(newItem);
            SelectedBreed = newItem;
            BreedName = "";
        }
        #endregion
        #region ClientInformation

        /// <summary>
        /// Read from WebFactory on each access; nothing is cached in this class.
        /// </summary>
        public ClientInformation Client { get { return WebFactory.Client; } }
        #endregion
        #region Properties
        /// <summary>
        /// Unlike the other loaders it inserts no placeholder and never selects a default item.
        /// </summary>
        private void LoadProperties()
        {
            var current = TestSubmission.PropertyID;

            IList<PropertyLookup> items;

            // Staff properties are mapped into PropertyLookup with their id, client, name,
            // address, email and active flag.
            if (IsStaff)
                items = SharedSyncData.Instance.ReturnClientProperties(StaffClientId.Value).Select(v => new PropertyLookup
                {
                    PropertyID = v.PropertyID,
                    ClientID = v.ClientID,
                    PropertyName = v.PropertyName,
                    PropertyAddress = v.PropertyAddress,
                    PropertyEmail = v.PropertyEmail,
                    Active = v.Active,
                }).ToList();
            else
                items = ClientSyncData.Instance.ReturnProperties();

            Properties = new ObservableCollection<PropertyLookup>(items);

            if (Properties.Any())
            {
                // There is no fallback here. If the stored property is not found, the selection is
                // left as it was.
                var selected = Properties.Where(v => v.PropertyID == current);
                if (selected.Any())
                {
                    SelectedProperty = selected.First();
                }
            }
        }
        #endregion
        #region Load Paddocks

        private void LoadPaddocks()
        {
            // Taken before the rebuild, because selecting a paddock below writes PaddockID back
            // into the record.
            var currentPaddockId = TestSubmission.PaddockID;

            IList<PaddockLookup> items;

            // Staff paddocks are filtered by client and property; client paddocks by property
            // alone.
            if (IsStaff)
                items = SharedSyncData.Instance.ReturnPaddocksByClientProperty(StaffClientId.Value, TestSubmission.PropertyID)
                    .Select(v => new PaddockLookup
                    {
                        ClientId = v.ClientId,
                        PaddockName = v.PaddockName,
                        PropertyID = v.PropertyID,
                        PaddockID = v.PaddockID,
                    }).ToList();
            else
            {
                items = ClientSyncData.Instance.ReturnPaddocksByProperty(TestSubmission.PropertyID).ToList();
                // Client lists get an "Other..." entry with id -1, which turns on ShowNewPaddock.
                // The placeholder is then put above it.
                items.Insert(0, new PaddockLookup
                {
                    PaddockID = -1,
                    PaddockName = "Other...",
                });
            }

            Paddocks = new ObservableCollection<PaddockLookup>(items);
            // After both inserts a client list reads placeholder, "Other...", then the stored
            // paddocks; a staff list has only the placeholder before its paddocks.
            Paddocks.Insert(0, SelectPaddockItem);

            // Unlike the other loaders, the match also runs when the stored PaddockID is null, and
            // then selects the first item whose PaddockID is null, if there is one.
            if (Paddocks.Any())
            {
                var selected = Paddocks.Where(v => v.PaddockID == currentPaddockId);

                if (selected.Any())
                    SelectedPaddock = selected.First();
                else
                    SelectedPaddock = Paddocks.First();
            }
        }
        #endregion
        #region Load Stock Conditions

        /// <summary>
        /// No placeholder is inserted, so with no stored id the first condition returned by the
        /// store is selected and its id is written to the record.
        /// </summary>
        private void LoadStockConditions()
        {
            IList<StockConditionLookup> items;

            if (IsStaff)
            {
                items = SharedSyncData.Instance.ReturnStockConditions().Select(v => new StockConditionLookup
                {
                    ConditionCode = v.ConditionCode,
                    ConditionName = v.ConditionName,
                    StockConditionID = v.StockConditionID,
                }).ToList();
            }
            else
                items = ClientSyncData.Instance.ReturnStockConditions();

            StockConditions = new ObservableCollection<StockConditionLookup>(items);

            if (StockConditions.Any())
            {
                if (TestSubmission.StockConditionID.HasValue)
                {
                    var matching = StockConditions.Where(v => v.StockConditionID == TestSubmission.StockConditionID);

                    if (matching.Any())
                        SelectedStockCondition = matching.First();
                    else
                        SelectedStockCondition = StockConditions.First();
                }
                else
                    SelectedStockCondition = StockConditions.First();
            }
        }
        #endregion


        #endregion

        #endregion


        public event EventHandler CloseView;

        #region StockPerformanceConcern

        /// <summary>
        /// A missing value on the record reads as false. Setting false on such a record does
        /// nothing, because the getter already reports false, so the record keeps its missing
        /// value.
        /// </summary>
        public bool StockPerformanceConcern
        {
            get
            {
                if (TestSubmission == null)
                    return false;

                if (!TestSubmission.StockPerformanceConcern.HasValue)
                    return false;

                return TestSubmission.StockPerformanceConcern.Value;
            }

            set
            {
                if (!Object.Equals(value, StockPerformanceConcern))
                {
                    TestSubmission.StockPerformanceConcern = value;
                    RaisePropertyChanged(() => StockPerformanceConcern);
                }
            }

        }
        #endregion

        #region IsIndividual

        /// <summary>
        /// SetupIndividualForMob turns this on for individual-only mobs through this setter, which
        /// writes to the record and raises the notification.
        /// </summary>
        public bool IsIndividual
        {
            get
            {
                if (TestSubmission == null)
                    return false;

                return TestSubmission.IsIndividual;
            }

            set
            {
                if (!Object.Equals(value, IsIndividual))
                {
                    TestSubmission.IsIndividual = value;
                    RaisePropertyChanged(() => IsIndividual);
                }
            }
        }
        #endregion

        #region Max Date

        public DateTime MaxDate {
            get
            {
                // Recalculated on every read. It is raised when a submission opens so date limits
                // move to the current day.
                return DateTime.Now.Date;
            }
        }

        #endregion
        protected override void DoDispose(bool disposing)
        {
            // Commands are released only on the managed disposal path.
            if(disposing)
            {

                // Dispose managed Objects
                AddBreedCommand.Dispose();
                SaveCommand.Dispose();
                if (CloseCommand!=null)
                    CloseCommand.Dispose();
            }
        }

      private void SetupIndividualForMob()
      {
          // Without a mob, IndividualOnly is cleared. An individual-only mob forces IsIndividual
          // on, but nothing here turns IsIndividual off again.
          if (Mobs == null || TestSubmission == null || !TestSubmission.MobID.HasValue)
          {
              IndividualOnly = false;
              return;
          }

          // Matched by id against the loaded Mobs list, so a mob that is not in the list counts as
          // not individual-only.
          var items = Mobs.Where(v => v.MobId == TestSubmission.MobID.Value);

          if (items.Any())
          {
              var item = items.First();
              // A null IndividualOnly on the mob counts as false. Example: mob 5 marked true sets
              // IndividualOnly and IsIndividual to true; then choosing mob 6 marked false sets
              // IndividualOnly to false while IsIndividual stays true.
              IndividualOnly = item.IndividualOnly.HasValue && item.IndividualOnly.Value;

              if (IndividualOnly)
              {
                  IsIndividual = true;
              }
          }
          else
          {
              IndividualOnly = false;
          }
      }

      private bool _IndividualOnly;
      public bool IndividualOnly
      {
          get { return _IndividualOnly; }
          set { if (value != _IndividualOnly) { _IndividualOnly = value; RaisePropertyChanged("IndividualOnly"); } }
      }

      /// <summary>
      /// Loads a stored submission and takes its baseline copy before lookups load, so restoring
      /// selections does not count as a change.
      /// </summary>
      public void LoadSubmission(int sampleId)
      {
          RaisePropertyChanged(() => MaxDate);
          
          // The stored record replaces the current one before any lookup runs, so each loader
          // restores its selection from this record's ids.
          TestSubmission = ClientSyncData.Instance.ReturnTestSubmission(sampleId);
          OrigTestSubmission = new TestSubmissionSync();
          ChangeTrackingHelper.Clone(TestSubmission, OrigTestSubmission);
          // Restoring selections writes the same ids back. Any id that differs, such as a fallback
          // to a placeholder or a mob's last breed, is written after the clone and can make
          // HasChanges true.
          LoadLookups();
      }
    }
}
