/*
 * Edits the breed lookup list for one agent: the user picks an animal type, the breeds of that
 * type load from the web API, and picking a breed loads an editable copy of it. Every server call
 * runs through its own WebClient whose completion handler unhooks itself and disposes the client,
 * so results reach the properties asynchronously. Breed is the copy under edit and OrigBreed a
 * separately deserialized baseline; HasChanges compares the two, and the selection setters and
 * CloseSave use it to prompt before edits are lost. IsSaving is shared by the single-breed update,
 * the add and the whole-list save, so only one of them runs at a time. Reordering swaps SortOrder
 * values in memory until SaveAll posts the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.Shared;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using NorvoVio.TableMaintenanceWindows;

namespace NorvoVio.ViewModels
{
    public class BreedViewModel : ViewModelBase
    {
        #region CTOR
        /// <summary>
        /// Builds the command objects and starts the animal-type download; nothing is selected yet,
        /// so no breed list loads until SelectedAnimalType is set.
        /// </summary>
        public BreedViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            BreedOrderChange = false;
            SetupCommands();
            LoadLookups();
        }

        /// <summary>
        /// Prepares a blank breed for adding under the given type. Chaining runs the first
        /// constructor, so the animal types still download. Only AnimalType is set, not
        /// SelectedAnimalType, so no breed list load starts, and OrigBreed stays null, so
        /// HasChanges compares null with this new breed.
        /// </summary>
        public BreedViewModel(AnimalType animalType, int AgentID)
            : this(AgentID)
        {
            Breed = new Breed();
            AnimalType = animalType;
            Breed.AnimalTypeID = animalType.AnimalTypeID;
            Breed.AgentID = this.AgentID;
        }
        #endregion CTOR

        #region LOCAL VARS
        /// <summary>
        /// Agent whose breeds are listed; sent with the breed list query and copied onto a new
        /// breed.
        /// </summary>
        private int AgentID;

        #endregion LOCAL VARS

        #region BINDING COMMANDS

        #region SAVEALL COMMAND
        /// <summary>
        /// Shared guard for the three upload paths (update, add, save all); set before a request
        /// starts and cleared first thing in each completion, even on error.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _SaveAllCommand;
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }
        public RelayCommand SaveAllCommand
        {
            get
            {
                return _SaveAllCommand;
            }
            set
            {
                _SaveAllCommand = value;
                RaisePropertyChanged(() => SaveAllCommand);
            }
        }
        /// <summary>
        /// Both are needed because the completion looks up the current Breed's BreedID in the list
        /// the server returns.
        /// </summary>
        public bool SaveAllCommandCanExecute()
        {
            if (Breeds == null || Breed == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Posts the whole Breeds list, with the SortOrder values changed by the reorder commands,
        /// as one JSON array. A second call while any save runs returns without a message, unlike
        /// UpdateBreed and AddBreed.
        /// </summary>
        public void SaveAllCommandExecute()
        {
            if (!SaveAllCommandCanExecute())
            {
                ShowMessage("Changes not detected");
                return;
            }

            if (IsSaving)
            {
                return;
            }

            IsSaving = true;

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(saveBreeds_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updatebreedlist/"), Newtonsoft.Json.JsonConvert.SerializeObject(Breeds));
        }
        private void saveBreeds_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(saveBreeds_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                // The response is deserialized twice so OrigBreed is a separate instance from
                // Breed, and edits to Breed do not reach the baseline HasChanges compares with.
                // Breed and SelectedBreed are both the first match in the same sorted list, so
                // they end up as one object.
                var completedBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Breed>>(e.Result).OrderBy(v => v.SortOrder).ToList();
                OrigBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Breed>>(e.Result).First(v => v.BreedID == Breed.BreedID);
                Breed = completedBreed.First(v => v.BreedID == Breed.BreedID);
                SelectedBreed = completedBreed.First(v => v.BreedID == Breed.BreedID);
                Breeds = completedBreed;
                // BreedOrderChange is still true while SelectedBreed is assigned above, so that
                // setter skips its save prompt; clearing the flag only now keeps that order.
                BreedOrderChange = false;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion SAVEALL COMMAND

        /// <summary>
        /// The WPF calls of this screen (a message, the save prompt), kept apart so that its logic
        /// runs without WPF. The prompt's Yes gives true, No false, Cancel null.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        protected virtual bool? AskSaveChanges()
        {
            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            return result == MessageBoxResult.Yes ? true : result == MessageBoxResult.No ? false : null;
        }

        #region CHANGEORDERSTATUS COMMAND
        private RelayCommand _ChangeOrderCommand;
        public RelayCommand ChangeOrderCommand
        {
            get
            {
                return _ChangeOrderCommand;
            }
            set
            {
                _ChangeOrderCommand = value;
                RaisePropertyChanged(() => ChangeOrderCommand);
            }
        }

        /// <summary>
        /// Only marks the list as being reordered. While the flag is set, a new animal type is
        /// ignored, a new breed skips the save prompt, and CloseSave offers to save the whole list;
        /// the SaveAll completion clears it.
        /// </summary>
        public void ChangeOrderCommandExecute()
        {
            if(Breeds != null && Breeds.Any())
            {
                BreedOrderChange = true;
            }
        }
        #endregion CHANGEORDERSTATUS COMMAND

        #region BREEDORDERCHANGE
        private bool _BreedOrderChange;
        public bool BreedOrderChange
        {
            get { return _BreedOrderChange; }
            set
            {
                _BreedOrderChange = value;
                RaisePropertyChanged(() => BreedOrderChange);
            }
        }
        #endregion BREEDORDERCHANGE

        #region SORT COMMAND
        #region EARLIERSORT
        private RelayCommand _EarlierSortCommand;
        public RelayCommand EarlierSortCommand
        {
            get
            {
                return _EarlierSortCommand;
            }
            set
            {
                _EarlierSortCommand = value;
                RaisePropertyChanged(() => EarlierSortCommand);
            }
        }
        #endregion EARLIERSORT
        #region LATERSORT
        private RelayCommand _LaterSortCommand;
        public RelayCommand LaterSortCommand
        {
            get
            {
                return _LaterSortCommand;
            }
            set
            {
                _LaterSortCommand = value;
                RaisePropertyChanged(() => LaterSortCommand);
            }
        }
        #endregion LATERSORT
        #region METHOD
        /// <summary>
        /// Returns false unless Breeds is loaded and holds the selected breed.
        /// </summary>
        private bool EarlierSortCommandCanExecute()
        {
            // Also false when the selected breed is already first, since there is no earlier
            // neighbour to swap with.
            return Breeds != null && Breeds.Contains(SelectedBreed) && !Object.Equals(Breeds.First(), SelectedBreed);
        }
        /// <summary>
        /// Swaps SortOrder with the breed just before it and rebuilds the list sorted. With orders
        /// [10, 20, 30] and the third selected, it takes 20, its neighbour takes 30, and the sorted
        /// list puts it second. ToList gives a new list instance, which the Breeds setter needs to
        /// raise a change. Equal SortOrder values swap to no move, since OrderBy keeps the existing
        /// order for ties. The step relies on Breeds already being in SortOrder order, which every
        /// load and save here provides.
        /// </summary>
        public void EarlierSortCommandExecute()
        {
            if (EarlierSortCommandCanExecute())
            {
                int index = Breeds.IndexOf(SelectedBreed);
                int prevSortOrder = SelectedBreed.SortOrder;
                SelectedBreed.SortOrder = Breeds.ElementAt(index - 1).SortOrder;
                Breeds.ElementAt(index - 1).SortOrder = prevSortOrder;
                Breeds = Breeds.OrderBy(v => v.SortOrder).ToList();
            }
        }
        private bool LaterSortCommandCanExecute()
        {
            return Breeds != null && Breeds.Contains(SelectedBreed) && !Object.Equals(Breeds.Last(), SelectedBreed);
        }
        /// <summary>
        /// Mirror of EarlierSortCommandExecute with the following neighbour: with [10, 20, 30] and
        /// the first selected, it takes 20 and moves to second place. Neither move sets
        /// BreedOrderChange; that is left to ChangeOrderCommand.
        /// </summary>
        public void LaterSortCommandExecute()
        {
            if (LaterSortCommandCanExecute())
            {
                int index = Breeds.IndexOf(SelectedBreed);
                int prevSortOrder = SelectedBreed.SortOrder;
                SelectedBreed.SortOrder = Breeds.ElementAt(index + 1).SortOrder;
                Breeds.ElementAt(index + 1).SortOrder = prevSortOrder;
                Breeds = Breeds.OrderBy(v => v.SortOrder).ToList();
            }
        }
        #endregion METHOD
        #endregion SORT COMMAND

        #region ADD COMMAND
        private RelayCommand _AddCommand;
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
        private bool AddCommandCanExecute()
        {
            return HasChanges();
        }
        /// <summary>
        /// Posts the current Breed as a new breed only when it differs from OrigBreed, which stays
        /// null on the constructor path that prepares a blank breed.
        /// </summary>
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddBreed();
            }
            else
                MessageBox.Show("No information detected");
        }
        #endregion ADD COMMAND

        #region ADDNEWWINDOW COMMAND
        private RelayCommand _AddNewWindowCommand;
        public RelayCommand AddNewWindowCommand
        {
            get
            {
                return _AddNewWindowCommand;
            }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }
        /// <summary>
        /// The dialog gets this view model as its DataContext, so its bindings act on this
        /// instance. ShowDialog blocks until it closes, and the breed list is then reloaded to
        /// include anything added, which also clears Breed and OrigBreed.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            
            if (AddNewWindowCommandCanExecute())
            {
                AddBreedWindow addBreedWindow = new AddBreedWindow(this.SelectedAnimalType, this.AgentID);
                addBreedWindow.DataContext = this;
                addBreedWindow.ShowDialog();

                LoadBreeds();
            }
            else
                MessageBox.Show("Please select an AnimalType first.");

        }
        private bool AddNewWindowCommandCanExecute()
        {
            if (SelectedAnimalType == null)
            {
                return false;
            }
            return true;
        }

        #endregion ADDNEWWINDOW COMMAND

        #region UPDATE COMMAND
        /// <summary>
        /// True only while a save started by CloseSave is in flight.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;
        #endregion UPDATE COMMAND

        #region UPDATE COMMAND
        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }
        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }
        /// <summary>
        /// Sends Breed to the single-breed update only when it differs from OrigBreed.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateBreed();
            }
            else
                MessageBox.Show("Changes not detected.");
        }
        #endregion UPDATE COMMAND

        #endregion BINDING COMMANDS

        #region METHODS

        #region CLOSESAVE
        /// <summary>
        /// Returns true when the view may close now and false when it must stay open, either
        /// because the user cancelled or because a save has started whose completion raises
        /// CloseView. A pending reorder is handled first: Yes starts the list save and returns true
        /// at once, without waiting for the upload. Otherwise unsaved breed edits are prompted for,
        /// and a BreedID of zero or less is added rather than updated.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            if (BreedOrderChange)
            {
                MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    SaveAllCommandExecute();
                    return true;
                }
                else
                    return false;
            }
            if (!HasChanges())
            {
                return true;
            }
            MessageBoxResult breedSaveResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (breedSaveResult == MessageBoxResult.No)
            {
                return true;
            }
            else if (breedSaveResult == MessageBoxResult.Yes)
            {
                // Marks this save as part of closing. The update and add completions then raise
                // CloseView only after a successful save. The flag is cleared at the end of every
                // completion, whatever the outcome.
                _closeSave = true;
                if (Breed.BreedID <= 0)
                {
                    AddBreed();
                }
                else
                {
                    UpdateBreed();
                }
            }
            return false;
        }
        #endregion CLOSESAVE

        #region HASCHANGES
        /// <summary>
        /// The comparison is left entirely to ChangeTrackingHelper; after each load or save, Breed
        /// and OrigBreed are distinct objects built from one response.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigBreed, Breed);

        }
        #endregion HASCHANGES

        #region LOOKUPS LOAD
        private void LoadLookups()
        {
            LoadAnimalTypes();
        }

        #endregion LOOKUPS LOAD

        #region COMMANDS SETUP
        /// <summary>
        /// Each command gets only its execute method; the matching CanExecute checks run inside
        /// those methods, which show a message or do nothing when a check fails.
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            EarlierSortCommand = new RelayCommand(EarlierSortCommandExecute);
            LaterSortCommand = new RelayCommand(LaterSortCommandExecute);
            SaveAllCommand = new RelayCommand(SaveAllCommandExecute);
            ChangeOrderCommand = new RelayCommand(ChangeOrderCommandExecute);
        }
        #endregion COMMANDS SETUP

        #region LOAD Breed
        /// <summary>
        /// Clears the edited breed and its baseline first, so no breed from the previous type stays
        /// in edit while the new list downloads. Without a selected type the list is cleared too
        /// and no request is sent.
        /// </summary>
        private void LoadBreeds()
        {
            OrigBreed = null;
            Breed = null;


            if (SelectedAnimalType == null)
            {
                Breeds = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(AnimalBreeds_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AnimalBreeds/?animaltypeId=" + SelectedAnimalType.AnimalTypeID.ToString()
                + "&AgentID=" + AgentID.ToString()));
        }
        private void AnimalBreeds_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(AnimalBreeds_wc_DownloadStringCompleted);
            if (e.Error == null)
            {
                // Sorted on arrival so list position matches SortOrder, which the reorder commands
                // depend on.
                Breeds = (Newtonsoft.Json.JsonConvert.DeserializeObject<List<Breed>>(e.Result).OrderBy(v => v.SortOrder)).ToList();
            }
            else
            { WebErrorHelper.ProcessWebError(e.Error); }
            wc.Dispose();
        }
        private List<Breed> _Breeds;
        public List<Breed> Breeds
        {
            get { return _Breeds; }
            set
            {
                // List<Breed> does not override Equals, so this is a reference check: assigning a
                // new list raises the change, while adding or removing items in the existing list
                // does not.
                if (!Object.Equals(value, Breeds))
                {
                    _Breeds = value;
                    RaisePropertyChanged(() => Breeds);
                }
            }
        }


        #endregion LOAD Breed

        #region Breed
        /// <summary>
        /// Derived from Breed, which is why the Breed setter raises this name as well.
        /// </summary>
        public bool BreedSelected
        {
            get { return Breed != null; }
        }
        private Breed _Breed;
        public Breed Breed
        {
            get { return _Breed; }
            set
            {
                if (!Object.Equals(value, Breed))
                {
                    _Breed = value;
                    RaisePropertyChanged(() => Breed);
                    RaisePropertyChanged(() => BreedSelected);
                }
            }
        }
        #endregion Breed

        #region OrigBreed
        private Breed _OrigBreed;
        public Breed OrigBreed
        {
            get { return _OrigBreed; }
            set
            {
                if (!Object.Equals(value, OrigBreed))
                {
                    _OrigBreed = value;
                    RaisePropertyChanged(() => OrigBreed);
                }
            }
        }
        #endregion OrigBreed

        #region SelectedBreed
        /// <summary>
        /// Breed chosen while the user answered Yes to saving; held until the update completion
        /// applies it.
        /// </summary>
        private Breed newBreedSelection;
        private Breed _SelectedBreed;
        public Breed SelectedBreed
        {
            get { return _SelectedBreed; }
            set
            {
                if (!Object.Equals(value, SelectedBreed))
                {
                    // A prompt is shown only when moving away from a selected breed with unsaved
                    // edits and no pending reorder. No applies the new breed at once and LoadBreed
                    // replaces the edits; Yes keeps the old selection, stores the new one and
                    // starts UpdateBreed, whose completion selects it; Cancel keeps the old
                    // selection and pushes it back to the control.
                    if (SelectedBreed != null && HasChanges() && !BreedOrderChange)
                    {
                        bool? result = AskSaveChanges();
                        if (result == false)
                        {
                            _SelectedBreed = value;
                            RaisePropertyChanged(() => SelectedBreed);
                            LoadBreed();
                        }
                        else if (result == true)
                        {
                            newBreedSelection = value;
                            UpdateBreed();
                        }
                        else
                        {
                            ReselectBreed();
                        }
                    }
                    else
                    {
                        _SelectedBreed = value;
                        RaisePropertyChanged(() => SelectedBreed);
                        LoadBreed();

                    }
                }
            }
        }

        /// <summary>
        /// Puts the current selection back in front of the bound control through two notifications:
        /// null first, then, after a 125 ms sleep on a worker thread, the old value again.
        /// BackgroundWorker raises RunWorkerCompleted through the synchronization context captured
        /// at RunWorkerAsync, so on the UI thread the restore runs there.
        /// </summary>
        private void ReselectBreed()
        {
            var tmpBreed = SelectedBreed;
            _SelectedBreed = null;
            RaisePropertyChanged(() => SelectedBreed);

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (s, e) => { Thread.Sleep(125); };
            bgWorker.RunWorkerCompleted += (s, e) =>
            {
                _SelectedBreed = tmpBreed;
                RaisePropertyChanged(() => SelectedBreed);

            };

            bgWorker.RunWorkerAsync();
        }
        #endregion SelectedBreed

        #region BreedName
        private string _BreedName;
        public string BreedName
        {
            get { return _BreedName; }
            set
            {
                if (!String.Equals(value, BreedName))
                {
                    _BreedName = value;
                    RaisePropertyChanged(() => BreedName);
                }
            }
        }
        #endregion BreedName

        #region LOAD Breed
        /// <summary>
        /// Fetches the selected breed by ID; with nothing selected it leaves Breed and OrigBreed as
        /// they are.
        /// </summary>
        private void LoadBreed()
        {
            if (SelectedBreed == null)
            {
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(breeds_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Breed/?selectedBreedID=" + SelectedBreed.BreedID.ToString()));
        }
        private void breeds_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(breeds_wc_DownloadStringCompleted);
            if (e.Error == null)
            {
                // Two deserializations of one response give Breed and OrigBreed as separate
                // instances, so edits to Breed leave the baseline intact. OrigBreed is set first,
                // so both already match when Breed's change is raised.
                var tmpBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<Breed>(e.Result);
                OrigBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<Breed>(e.Result);
                Breed = tmpBreed;
            }
            else
            { WebErrorHelper.ProcessWebError(e.Error); }
            wc.Dispose();
        }
        #endregion LOAD Breed

        #region AnimalTypes
        /// <summary>
        /// Fills the animal type list; called from the constructor through LoadLookups.
        /// </summary>
        private void LoadAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_animalTypes_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/animaltypes/"));
        }
        /// <summary>
        /// Mirrors the selection into AnimalType and reloads its breeds. A null selection clears
        /// AnimalType only; Breeds and Breed keep their old values because LoadBreeds is not
        /// called.
        /// </summary>
        private void LoadAnimalType()
        {
            if (SelectedAnimalType == null)
            {
                AnimalType = null;
                return;
            }
            AnimalType = SelectedAnimalType;
            LoadBreeds();
        }

        private void wc_animalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_animalTypes_DownloadStringCompleted);
            if (e.Error == null)
            {
                AnimalTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            { WebErrorHelper.ProcessWebError(e.Error); }
            wc.Dispose();
        }
        private AnimalTypeCollection _AnimalTypes;
        public AnimalTypeCollection AnimalTypes
        {
            get { return _AnimalTypes; }
            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    _AnimalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        private AnimalType _AnimalType;
        public AnimalType AnimalType
        {
            get { return _AnimalType; }
            set
            {
                if (!Object.Equals(value, AnimalType))
                {
                    _AnimalType = value;
                    RaisePropertyChanged(() => AnimalType);
                }
            }
        }
        /// <summary>
        /// Type chosen while the user answered Yes to saving; applied by the update completion.
        /// </summary>
        private AnimalType newAnimalTypeSelection;
        private AnimalType _SelectedAnimalType;
        public AnimalType SelectedAnimalType
        {
            get { return _SelectedAnimalType; }
            set
            {
                if (!Object.Equals(value, SelectedAnimalType))
                {
                    // While a reorder is pending, a new type is dropped without a notification, so
                    // the field keeps the old type.
                    if (BreedOrderChange)
                    {
                        return;
                    }
                    if (SelectedAnimalType != null && HasChanges())
                    {
                        bool? result = AskSaveChanges();
                        if (result == false)
                        {
                            _SelectedAnimalType = value;
                            // Points OrigBreed at Breed itself, so the change check compares one
                            // object with itself until LoadBreeds clears both.
                            OrigBreed = Breed;
                            RaisePropertyChanged(() => SelectedAnimalType);
                            LoadAnimalType();
                        }
                        else if (result == true)
                        {
                            newAnimalTypeSelection = value;
                            UpdateBreed();
                        }
                        else
                        {
                            ReselectAnimalType();
                        }

                    }
                    else
                    {
                        _SelectedAnimalType = value;
                        RaisePropertyChanged(() => SelectedAnimalType);
                        LoadAnimalType();
                    }

                }
            }
        }

        /// <summary>
        /// Same null-then-restore as ReselectBreed, for the animal type selection.
        /// </summary>
        private void ReselectAnimalType()
        {
            var tmpAnimal = SelectedAnimalType;
            _SelectedAnimalType = null;
            RaisePropertyChanged(() => SelectedAnimalType);

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (s, e) => { Thread.Sleep(125); };
            bgWorker.RunWorkerCompleted += (s, e) =>
            {
                _SelectedAnimalType = tmpAnimal;
                RaisePropertyChanged(() => SelectedAnimalType);

            };

            bgWorker.RunWorkerAsync();
        }

        #endregion AnimalTypes

        #region UPDATE Breed
        /// <summary>
        /// Posts the current Breed to the single-breed update; a call while any save runs shows a
        /// message and sends nothing.
        /// </summary>
        private void UpdateBreed()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(Breed_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateBreed/"), Newtonsoft.Json.JsonConvert.SerializeObject(Breed));
        }
        private void Breed_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(Breed_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                // A null response leaves Breed null and skips the list and selection steps below;
                // a returned breed with HasErrors stays in Breed and takes the else branch.
                var completedBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<Breed>(e.Result);
                Breed = completedBreed;

                if (completedBreed != null)
                {
                    if (!completedBreed.HasErrors)
                    {
                        MessageBox.Show("Breed Updated");
                        OrigBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<Breed>(e.Result);
                        // Replaces the selected breed's entry in place with a third copy of the
                        // response, distinct from Breed and OrigBreed. The list instance stays the
                        // same, so no Breeds change is raised.
                        int index = Breeds.IndexOf(SelectedBreed);
                        Breeds.RemoveAt(index);
                        var newBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<Breed>(e.Result);
                        Breeds.Insert(index, newBreed);
                        // A switch asked for before Yes takes the place of the reselect, so only
                        // one load is started.
                        if (newAnimalTypeSelection == null && newBreedSelection == null)
                            SelectedBreed = newBreed;

                        // Switches stored by a Yes answer are applied here, once OrigBreed and
                        // Breed both come from this response, and then cleared.
                        if (newAnimalTypeSelection != null)
                        {
                            SelectedAnimalType = newAnimalTypeSelection;
                            newAnimalTypeSelection = null;
                        }
                        if (newBreedSelection != null)
                        {

                            SelectedBreed = newBreedSelection;
                            newBreedSelection = null;
                        }


                        if (_closeSave)
                        {
                            CloseView(this, new EventArgs());
                        }

                    }
                    else
                    {
                        // The selection fields were never changed for a stored switch, so these
                        // calls only push the current type and breed back to the bound controls.
                        ReselectAnimalType();
                        ReselectBreed();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectAnimalType();
                ReselectBreed();
            }
            // Runs after every outcome: the close flag and both stored switches are cleared, so a
            // failed save drops the switch the user asked for.
            _closeSave = false;
            newAnimalTypeSelection = null;
            newBreedSelection = null;
            wc.Dispose();
        }

        /// <summary>
        /// Raised only after a save started from CloseSave succeeds.
        /// </summary>
        public event EventHandler CloseView;
        #endregion UPDATE Breed

        #region ADD Breed
        /// <summary>
        /// Posts Breed to the add endpoint; shares the IsSaving guard with the update and list
        /// save.
        /// </summary>
        private void AddBreed()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addBreed_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addBreed/"), Newtonsoft.Json.JsonConvert.SerializeObject(Breed));
        }
        private void addBreed_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(addBreed_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                // The returned breed replaces Breed, but OrigBreed and Breeds are left as they
                // are; the add-window path reloads the list once its dialog closes.
                var completedBreed = Newtonsoft.Json.JsonConvert.DeserializeObject<Breed>(e.Result);
                Breed = completedBreed;
                if (Breed != null && !Breed.HasErrors && BreedAdded != null)
                {
                    // Raised only when a subscriber exists and the returned breed has no errors.
                    BreedAdded(this, new EventArgs());
                }
                if (Breed != null && !Breed.HasErrors && _closeSave)
                {
                    CloseView(this, new EventArgs());
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            _closeSave = false;
            wc.Dispose();
        }
        public event EventHandler BreedAdded;
        #endregion ADD Breed

        #region DISPOSE
        /// <summary>
        /// Disposes all seven commands that SetupCommands creates.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                EarlierSortCommand.Dispose();
                LaterSortCommand.Dispose();
                SaveAllCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();
                ChangeOrderCommand.Dispose();
            }
        }
        #endregion DISPOSE
        #endregion METHODS

    }
}
