/*
 * Runs a WPF screen for maintaining stock classes grouped by animal type, with every read and
 * write going to a lookup-maintenance web API through asynchronous WebClient calls. Construction
 * loads the animal types; picking an animal type loads its stock classes, and picking a stock
 * class fetches that record twice, into an editable StockClass and a separate OrigStockClass that
 * HasChanges compares against. Single edits go out through the update or add endpoints, while
 * reordering swaps SortOrder values in memory and posts the whole list in one call. IsSaving is
 * shared by all three uploads, and each completion handler unsubscribes itself and disposes its
 * client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using ObvoTia.Helpers;


namespace NorvoVio.ViewModels
{
    /// <summary>
    /// View model behind the stock class maintenance view; it raises CloseView when a save started
    /// from CloseSave finishes, and StockClassAdded after a successful add.
    /// </summary>
    public class StockClassViewModel : ViewModelBase
    {
        #region privatevariables

        /// <summary>
        /// True from the start of an upload until its completion handler runs; UpdateStockClass,
        /// AddStockClass and SaveAllCommandExecute each refuse to start while it is set.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _ChangeOrderCommand;
        /// <summary>
        /// Set by ChangeOrderCommand and cleared only after the whole list has been saved; while
        /// set, CloseSave offers to save the list and the animal type selection is locked.
        /// </summary>
        private bool _StockClassOrderChange;
        private RelayCommand _EarlierSortCommand;
        private RelayCommand _LaterSortCommand;
        private RelayCommand _SaveAllCommand;

        private RelayCommand _AddCommand;
        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Set by CloseSave so that a successful update raises CloseView; cleared when the user
        /// cancels or the update fails.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;
        /// <summary>
        /// Stock classes of the selected animal type, kept sorted by SortOrder after every load,
        /// reorder and list save.
        /// </summary>
        private List<StockClass> _StockClasses;

        //selected stock class 
        private StockClass _StockClass;

        //orig stock class 
        private StockClass _OrigStockClass;

        //new stockcalss selection
        private StockClass newStockClassSelection;

        //seclected  stock class
        private StockClass _SelectedStockClass;

        //stock name 
        private string _StockClassName;

        /// <summary>
        /// Animal types for the selector, filled once by LoadAnimalTypes at construction.
        /// </summary>
        private AnimalTypeCollection _AnimalTypes;
        /// <summary>
        /// Animal type the current stock class belongs to, kept separate from SelectedAnimalType so
        /// the selector and the record can differ while a save is pending.
        /// </summary>
        private AnimalType _AnimalType;

        //new animaltype selection
        private AnimalType newAnimalTypeSelection;

        //selected animaltype
        private AnimalType _SelectedAnimalType;

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public StockClassViewModel()
        {
            // Commands are created before the lookup request starts, so bindings find non-null
            // commands as soon as the view model exists.
            this.SetupCommands();
            this.LoadLookups();
        }

        /// <summary>
        /// Starts a blank stock class already tied to the given animal type; the lookup load from
        /// the default constructor still runs first.
        /// </summary>
        public StockClassViewModel(AnimalType animalType)
            : this()
        {
            this.StockClass = new StockClass();
            this.AnimalType = animalType;
            this.StockClass.AnimalTypeID = animalType.AnimalTypeID;
        }
        #endregion

        #region Lookups

        /// <summary>
        /// Only the animal types are fetched up front; the stock classes wait until an animal type
        /// is selected.
        /// </summary>
        private void LoadLookups()
        {
            this.LoadAnimalTypes();
        }

        #endregion Lookups

        #region Command Setup

        /// <summary>
        /// Method to setup the all the command objects
        /// </summary>
        private void SetupCommands()
        {
            // Command for the update button
            this.UpdateCommand = new RelayCommand(this.UpdateCommandExecute);
            // None of the commands is given a can-execute delegate; the sort and save handlers
            // check their own conditions when they run.
            this.AddNewWindowCommand = new RelayCommand(this.AddNewWindowCommandExecute);
            this.AddCommand = new RelayCommand(this.AddCommandExecute);
            this.EarlierSortCommand = new RelayCommand(this.EarlierSortCommandExecute);
            this.LaterSortCommand = new RelayCommand(this.LaterSortCommandExecute);
            this.SaveAllCommand = new RelayCommand(this.SaveAllCommandExecute);
            this.ChangeOrderCommand = new RelayCommand(this.ChangeOrderCommandExecute);
        }
        #endregion Command Setup

        #region Properties


        /// <summary>
        /// Bound flag that lets the view show save progress; a change event is raised only when the
        /// value actually changes.
        /// </summary>
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value != _IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }



        public RelayCommand ChangeOrderCommand
        {
            get { return this._ChangeOrderCommand; }
            set
            {
                this._ChangeOrderCommand = value;
                this.RaisePropertyChanged(() => this.ChangeOrderCommand);
            }
        }

        /// <summary>
        /// Only switches the screen into reorder mode, and only if the list has at least one entry;
        /// nothing is saved until SaveAllCommand runs.
        /// </summary>
        public void ChangeOrderCommandExecute()
        {
            if (StockClasses != null && StockClasses.Any())
            {
                StockClassOrderChange = true;
            }
        }
        public bool StockClassOrderChange
        {
            get { return this._StockClassOrderChange; }
            set
            {
                this._StockClassOrderChange = value;
                this.RaisePropertyChanged(() => this.StockClassOrderChange);
            }
        }


        public RelayCommand EarlierSortCommand
        {
            get { return this._EarlierSortCommand; }
            set
            {
                this._EarlierSortCommand = value;
                this.RaisePropertyChanged(() => this.EarlierSortCommand);
            }
        }
        public RelayCommand LaterSortCommand
        {
            get { return this._LaterSortCommand; }
            set
            {
                this._LaterSortCommand = value;
                this.RaisePropertyChanged(() => this.LaterSortCommand);
            }
        }

        /// <summary>
        /// Moving earlier needs a selection that is in the list and is not already first.
        /// </summary>
        private bool EarlierSortCommandCanExecute()
        {
            return StockClasses != null && StockClasses.Count > 0 && SelectedStockClass != null
                && StockClasses.Contains(SelectedStockClass)
                && !Equals(StockClasses.First(), SelectedStockClass);
        }
        /// <summary>
        /// Swaps SortOrder values with the neighbour above and re-sorts into a new list. Example:
        /// SortOrders 10, 20, 30 with the item at index 1 (20) selected gives the selected item 10
        /// and the first item 20, so after OrderBy the selected item sits at index 0.
        /// </summary>
        public void EarlierSortCommandExecute()
        {
            if (EarlierSortCommandCanExecute())
            {
                var indx = StockClasses.IndexOf(SelectedStockClass);
                var OldIndx = SelectedStockClass.SortOrder;
                SelectedStockClass.SortOrder = StockClasses.ElementAt(indx - 1).SortOrder;
                StockClasses.ElementAt(indx - 1).SortOrder = OldIndx;
                // Assigning a new list (rather than moving items in place) makes the setter raise
                // a change so the grid redraws in the new order.
                StockClasses = StockClasses.OrderBy(v => v.SortOrder).ToList();
            }
        }
        /// <summary>
        /// Mirror of EarlierSortCommandCanExecute: the selection must be in the list and must not
        /// be the last item.
        /// </summary>
        private bool LaterSortCommandCanExecute()
        {
            return StockClasses != null && StockClasses.Count > 0 && SelectedStockClass != null
                && StockClasses.Contains(SelectedStockClass)
                && !Equals(StockClasses.Last(), SelectedStockClass);
        }
        /// <summary>
        /// Same swap as EarlierSortCommandExecute but with the neighbour below, so the selected
        /// item moves one place down after the re-sort.
        /// </summary>
        public void LaterSortCommandExecute()
        {
            if (LaterSortCommandCanExecute())
            {
                var indx = StockClasses.IndexOf(SelectedStockClass);
                var OldIndx = SelectedStockClass.SortOrder;
                SelectedStockClass.SortOrder = StockClasses.ElementAt(indx + 1).SortOrder;
                StockClasses.ElementAt(indx + 1).SortOrder = OldIndx;
                StockClasses = StockClasses.OrderBy(v => v.SortOrder).ToList();
            }
        }
        public RelayCommand SaveAllCommand
        {
            get { return this._SaveAllCommand; }
            set
            {
                this._SaveAllCommand = value;
                this.RaisePropertyChanged(() => this.SaveAllCommand);
            }
        }
        /// <summary>
        /// Determines if save all can execute or not and returns true or false accordingly
        /// </summary>
        /// <returns>Returns true or false</returns>
        public bool SaveAllCommandCanExecute()
        {
            // Both the list and a loaded stock class must exist, because the completion handler
            // looks up the current StockClassID in the returned list.
            return StockClasses != null && this.StockClass != null;
        }
        /// <summary>
        /// Saves all records in the stock class collection
        /// </summary>
        public void SaveAllCommandExecute()
        {
            // This path reports "Changes not detected" even though the check is only for a loaded
            // list and record.
            if (!this.SaveAllCommandCanExecute())
            {
                MessageBox.Show("Changes not detected");
                return;
            }
            // Unlike the single-record saves, a second save-all request while one is running is
            // ignored without a message.
            if (IsSaving)
            {
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
           
            wc.UploadStringCompleted += this.saveStockClasses_wc_uploadStringCompleted;
            // Posts the full list with its current SortOrder values; the server answers with the
            // saved list, which the completion handler reads back.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateStockClasslist/"), JsonConvert.SerializeObject(this.StockClasses));
        }

        /// <summary>
        /// Method called when the uploadstring method completes
        /// </summary>
        /// <param name="sender">The WebClient that raised the event</param>
        /// <param name="e">UploadStringCompletedEventArgs instance containting info related to the event</param>
        private void saveStockClasses_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before the response is processed, so any selection changes made below are
            // not blocked by the save guard.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= this.saveStockClasses_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                // The returned list is re-sorted here so the grid order follows SortOrder no
                // matter what order the server sends.
                var stockClasses = JsonConvert.DeserializeObject<List<StockClass>>(e.Result).OrderBy(v => v.SortOrder).ToList();
                // First throws if the returned list has no item with the current StockClassID.
                this.OrigStockClass = stockClasses.First(v => v.StockClassID == this.StockClass.StockClassID);
                this.StockClass = stockClasses.First(v => v.StockClassID == this.StockClass.StockClassID);
                // Setting the selection goes through the SelectedStockClass setter, which may
                // reload the record's details from the server.
                this.SelectedStockClass = stockClasses.First(v => v.StockClassID == this.StockClass.StockClassID);
                this.StockClasses = stockClasses;
                // Ends reorder mode, which unlocks the animal type selector and stops CloseSave
                // from asking to save the order.
                StockClassOrderChange = false;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public RelayCommand AddCommand
        {
            get { return this._AddCommand; }
            set
            {
                this._AddCommand = value;
                this.RaisePropertyChanged(() => this.AddCommand);
            }
        }

        /// <summary>
        /// Sends the new record only when HasChanges reports an edit; when nothing differs the
        /// command does nothing and shows no message.
        /// </summary>
        private void AddCommandExecute()
        {
            if (this.HasChanges())
            {
                this.AddStockClass();
                return;
            }
        }

        public RelayCommand AddNewWindowCommand
        {
            get { return this._AddNewWindowCommand; }
            set
            {
                this._AddNewWindowCommand = value;
                this.RaisePropertyChanged(() => this.AddNewWindowCommand);
            }
        }
        /// <summary>
        /// Opens the add dialog modally with this same view model as its data context, so the
        /// dialog edits StockClass directly.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            if (SelectedAnimalType == null)
            {
                MessageBox.Show("Please select an animal type first");
                return;
            }
            var addStockClassWindow = new AddStockClassWindow(this.SelectedAnimalType) { DataContext = this };
            addStockClassWindow.ShowDialog();

            // Runs after the dialog closes, reloading the list so an added stock class appears in
            // the grid.
            LoadStockClasses();
        }

        /// <summary>
        /// Returns true when the view may close right away and false when it must stay open, either
        /// because the user cancelled or because a single-record save is still running and will
        /// raise CloseView on success.
        /// </summary>
        public bool CloseSave()
        {
            // A close request during any upload is refused with a message.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            // A pending reorder is handled first; in this branch the single-record edit check
            // below is never reached.
            if (StockClassOrderChange)
            {
                MessageBoxResult ChangesActionresult = SavePromptWindow.Show("Save Changes?", "Yes", "No",
                    "Do you wish to save changes?",
                   true, true);
                if (ChangesActionresult == MessageBoxResult.No)
                {
                    //Data has changed but user does not want to save.  Return true so we can exit.
                    return true;
                }
                if (ChangesActionresult == MessageBoxResult.Yes)
                {
                    // The list save is only started here, yet true is returned at once, so the
                    // view can close before the list save completes.
                    SaveAllCommandExecute();
                    return true;
                }
                //User must have hit the cancel button
                return false;
            }
            // Set before the change check, so it is already true when the save started below
            // finishes and reads it.
            _closeSave = true;
            //First check to see if there are any changes
            if (!this.HasChanges())
            {
                //There are no changes so return true
                return true;
            }

            //prompt the user to see if they wish to save before leaving
            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?",
                   true, true);
            if (result == MessageBoxResult.No)
            {
                //Data has changed but user does not want to save.  Return true so we can exit.
                return true;
            }
            if (result == MessageBoxResult.Yes && StockClassOrderChange)
                SaveAllCommandExecute();
            else if (result == MessageBoxResult.Yes)
            {
                // An ID of zero or less is treated as a record the server has not stored yet, so
                // it is added instead of updated.
                if (this.StockClass.StockClassID <= 0)
                {
                    //add the stock class to the database
                    this.AddStockClass();
                }
                else
                {
                    //save changes to database
                    this.UpdateStockClass();
                }
            }
            else
            {
                // Any answer other than Yes or No counts as cancel, and clearing the flag stops a
                // later save from closing the view.
                _closeSave = false;
            }

            //Either a save has been started or the user cancelled, so do not exit yet.
            return false;
        }

        /// <summary>
        /// Compares the loaded snapshot with the edited object; because the two come from separate
        /// deserializations, edits to StockClass leave OrigStockClass unchanged.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(this.OrigStockClass, this.StockClass);
        }
        /// <summary>
        /// Property to hold a reference to the UpdateCommand
        /// </summary>
        public RelayCommand UpdateCommand
        {
            get { return this._UpdateCommand; }
            set
            {
                this._UpdateCommand = value;
                this.RaisePropertyChanged(() => this.UpdateCommand);
            }
        }
        /// <summary>
        /// Method invoked by the update command
        /// </summary>
        private void UpdateCommandExecute()
        {
            // Unlike AddCommandExecute, this reports when there is nothing to send.
            if (this.HasChanges())
            {
                this.UpdateStockClass();
                return;
            }

            MessageBox.Show("No changes were detected");
        }
        /// <summary>
        /// Clears the details before the request goes out, so the old record is not shown against
        /// the new animal type's list.
        /// </summary>
        private void LoadStockClasses()
        {
            this.OrigStockClass = null;
            this.StockClass = null;

            // With no animal type selected the list is emptied and no request is made.
            if (SelectedAnimalType == null)
            {
                StockClasses = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
          
            wc.DownloadStringCompleted += this.stockClasses_wc_DownloadStringCompleted;
            // The request is keyed by the selected type's AnimalTypeID; the matching completion
            // handler sorts the result by SortOrder.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AnimalStockClasses/?animaltypeId=" + SelectedAnimalType.AnimalTypeID.ToString()));
        }
        /// <summary>
        /// Method Invoked when the wc_DownloadStringCompleted event fired
        /// </summary>
        /// <param name="sender">The WebClient that raised the event</param>
        /// <param name="e">DownloadStringCompletedEventArgs instance containing the event data</param>
        private void stockClasses_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= this.stockClasses_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // On an error the old list stays in place, and the error is handed to
                // WebErrorHelper.
                this.StockClasses = JsonConvert.DeserializeObject<List<StockClass>>(e.Result).OrderBy(v => v.SortOrder).ToList();
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

    
        public List<StockClass> StockClasses
        {
            get { return this._StockClasses; }
            set
            {
                if (!Equals(value, this.StockClasses))
                {
                    this._StockClasses = value;
                    this.RaisePropertyChanged(() => this.StockClasses);
                }
            }
        }

      
        /// <summary>
        /// Read-only flag for the view; the StockClass setter raises its change event, since it has
        /// no field of its own.
        /// </summary>
        public bool StockClassSelected
        {
            get { return this.StockClass != null; }
        }
        /// <summary>
        /// Gets or sets the StockClass foundation object
        /// </summary>
        public StockClass StockClass
        {
            get { return this._StockClass; }
            set
            {
                if (!Equals(value, this.StockClass))
                {
                    // Both StockClass and StockClassSelected notify together, so controls bound to
                    // either refresh.
                    this._StockClass = value;
                    this.RaisePropertyChanged(() => this.StockClass);
                    this.RaisePropertyChanged(() => this.StockClassSelected);
                }
            }
        }
        /// <summary>
        /// Gets or sets the OrigStockClass
        /// </summary>
        public StockClass OrigStockClass
        {
            get { return this._OrigStockClass; }
            set
            {
                if (!Equals(value, this.OrigStockClass))
                {
                    this._OrigStockClass = value;
                    this.RaisePropertyChanged(() => this.OrigStockClass);
                }
            }
        }
        /// <summary>
        /// Gets or sets the selected StockClass
        /// </summary>
        public StockClass SelectedStockClass
        {
            get { return this._SelectedStockClass; }
            set
            {
                // A new selection is taken at once when nothing was selected before or nothing has
                // been edited; otherwise the user chooses Yes, No or Cancel.
                if (!Equals(value, this.SelectedStockClass))
                {
                    // Checking SelectedStockClass for null first skips HasChanges on the very
                    // first selection.
                    if (this.SelectedStockClass == null || !this.HasChanges())
                    {
                        this._SelectedStockClass = value;
                        this.RaisePropertyChanged(() => this.SelectedStockClass);
                        // Fetching the record again gives fresh copies of StockClass and
                        // OrigStockClass, which discards any unsaved edits.
                        this.LoadStockClass();
                    }
                    else
                    {
                        MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?",
                            true, true);
                        if (result == MessageBoxResult.No)
                        {
                            this._SelectedStockClass = value;
                            this.RaisePropertyChanged(() => this.SelectedStockClass);
                            this.LoadStockClass();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // The switch waits for the save: newStockClassSelection is applied in
                            // StockClass_wc_uploadStringCompleted only after a successful update.
                            this.newStockClassSelection = value;
                            this.UpdateStockClass();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            // Cancel leaves the field as it was, and ReselectStockClass pushes
                            // that old value back to the view.
                            this.ReselectStockClass();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Method to cause the StockClass View to go back to the previously
        /// selected StockClass
        /// </summary>
        private void ReselectStockClass()
        {
            // Raises a change with null and then, after about 125 ms, raises it again with the
            // previous value, so a bound grid that already moved its selection redraws the old
            // one. The field is written directly both times, so the setter, its save prompt and
            // the detail reload are not triggered.
            StockClass currStockClass = this.SelectedStockClass;
            this._SelectedStockClass = null;
            RaisePropertyChanged(() => this.SelectedStockClass);
            var bw = new BackgroundWorker();
            bw.DoWork += (s, e) => Thread.Sleep(125);
            // RunWorkerCompleted is raised back on the thread that started the worker, so the
            // restore and its change event happen on the UI thread.
            bw.RunWorkerCompleted += (s, e) =>
            {
                this._SelectedStockClass = currStockClass;
                this.RaisePropertyChanged(() => this.SelectedStockClass);
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Gets or sets the stock class name
        /// </summary>
        public string StockClassName
        {
            get { return this._StockClassName; }
            set
            {
                if (!Equals(value, this.StockClassName))
                {
                    this._StockClassName = value;
                    this.RaisePropertyChanged(() => this.StockClassName);
                }
            }
        }

        /// <summary>
        /// Method to load the details of the stock class selected in the
        /// grid
        /// </summary>
        private void LoadStockClass()
        {
            // With no selection there is nothing to fetch, and the current details are left as
            // they are.
            if (SelectedStockClass == null)
            {
                return;
            }

            var wc = WebFactory.ReturnWebClient(); ;
          
            wc.DownloadStringCompleted += this.StockClasses_wc_DownloadStringCompleted;
            // Called from the SelectedStockClass setter and from the save completion handler
            // whenever the selection changes.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/StockClass/?selectedStockClassID=" + SelectedStockClass.StockClassID.ToString()));
        }

        /// <summary>
        /// Method Invoked when the wc_DownloadStringCompleted event fired
        /// </summary>
        /// <param name="sender">The WebClient that raised the event</param>
        /// <param name="e">DownloadStringCompletedEventArgs instance containing the event data</param>
        private void StockClasses_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= this.StockClasses_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The same JSON is deserialized twice, giving StockClass and OrigStockClass
                // separate instances so that HasChanges can see edits.
                var StockClass = JsonConvert.DeserializeObject<StockClass>(e.Result);
                this.OrigStockClass = JsonConvert.DeserializeObject<StockClass>(e.Result);
                this.StockClass = StockClass;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Method to loas the animal types
        /// </summary>
        private void LoadAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            
            wc.DownloadStringCompleted += this.wc_animalTypes_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/animaltypes/"));
        }

        /// <summary>
        /// Method to load the selected animaltype details
        /// </summary>
        private void LoadAnimalType()
        {
            // Clearing the selector clears AnimalType but does not reload the stock classes, so
            // the list keeps its current contents.
            if (SelectedAnimalType == null)
            {
                this.AnimalType = null;
                return;
            }
            this.AnimalType = SelectedAnimalType;
            this.LoadStockClasses();
        }
        /// <summary>
        /// Method Invoked when the wc_DownloadStringCompleted event fired
        /// </summary>
        /// <param name="sender">The WebClient that raised the event</param>
        /// <param name="e">DownloadStringCompletedEventArgs instance containing the event data</param>
        private void wc_animalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= this.wc_animalTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Failures leave AnimalTypes null and hand the error to WebErrorHelper.
                this.AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Gets or sets the AnimalTypes
        /// </summary>
        public AnimalTypeCollection AnimalTypes
        {
            get { return this._AnimalTypes; }
            set
            {
                if (!Equals(value, this.AnimalTypes))
                {
                    this._AnimalTypes = value;
                    this.RaisePropertyChanged(() => this.AnimalTypes);
                }
            }
        }


        /// <summary>
        /// Gets and sets AnimalType
        /// </summary>
        public AnimalType AnimalType
        {
            get { return this._AnimalType; }
            set
            {
                // Called from the constructor, from LoadAnimalType and from the SelectedAnimalType
                // setter before an update is sent.
                if (!Equals(value, this.AnimalType))
                {
                    this._AnimalType = value;
                    this.RaisePropertyChanged(() => this.AnimalType);
                }
            }
        }
        /// <summary>
        /// Gets or sets the selected AnimalType
        /// </summary>
        public AnimalType SelectedAnimalType
        {
            get { return this._SelectedAnimalType; }
            set
            {
                // A pending reorder locks the selector: the new value is dropped and no change is
                // raised, so the bound control still shows the new choice.
                if (!Equals(value, this.SelectedAnimalType))
                {
                    if (this.StockClassOrderChange == true)
                        return;
                    // Same rule as the stock class selection: with no previous selection or no
                    // edits the switch happens at once and the list is reloaded.
                    if (this.SelectedAnimalType == null || !this.HasChanges())
                    {
                        this._SelectedAnimalType = value;
                        this.RaisePropertyChanged(() => this.SelectedAnimalType);
                        this.LoadAnimalType();
                    }
                    else
                    {
                        MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?",
                            true, true);
                        if (result == MessageBoxResult.No)
                        {
                            // The No branch changes the selection even though edits exist; the
                            // list reload then drops those edits.
                            this._SelectedAnimalType = value;

                            //need to update animal id or it will not send stock class update
                            if (value != null)
                                this.AnimalType = value;

                            //reset Orig
                            this.OrigStockClass = this.StockClass;
                            this.RaisePropertyChanged(() => this.SelectedAnimalType);
                            this.LoadAnimalType();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // Kept until the update succeeds, when
                            // StockClass_wc_uploadStringCompleted applies it through the setter,
                            // so the list reload also waits for the save.
                            this.newAnimalTypeSelection = value;

                            //need to update animal id or it will not send stock class update
                            if (value != null)
                                this.AnimalType = value;

                            this.UpdateStockClass();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            // Cancel uses the same null-then-restore routine as
                            // ReselectStockClass.
                            this.ReselectAnimalType();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Method to cause the AnimalType View to go back to the previously
        /// selected AnimalType
        /// </summary>
        private void ReselectAnimalType()
        {
            // Same technique as ReselectStockClass: the field is cleared and then restored after a
            // short delay on the UI thread, without going through the setter's prompt or reload.
            AnimalType currAnimalType = this.SelectedAnimalType;
            this._SelectedAnimalType = null;
            RaisePropertyChanged(() => this.SelectedAnimalType);
            var bw = new BackgroundWorker();
            bw.DoWork += (s, e) => Thread.Sleep(125);
            bw.RunWorkerCompleted += (s, e) =>
            {
                this._SelectedAnimalType = currAnimalType;
                this.RaisePropertyChanged(() => this.SelectedAnimalType);
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Method to update the StockClass
        /// </summary>
        private void UpdateStockClass()
        {
            // Uses the same IsSaving guard as AddStockClass and SaveAllCommandExecute, so only one
            // upload runs at a time.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            //create a webclient object and subscribe to the uploadstringcompleted method
            var wc = WebFactory.ReturnWebClient();
           
            wc.UploadStringCompleted += this.StockClass_wc_uploadStringCompleted;
            // Sends the edited record; the server replies with the saved record, and its HasErrors
            // flag decides success or failure in the completion handler.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateStockClass/"), JsonConvert.SerializeObject(this.StockClass));
        }

        /// <summary>
        /// Method invoked when the wc_uploadStringCompleted event fires
        /// </summary>
        /// <param name="sender">The WebClient that raised the event</param>
        /// <param name="e">UploadStringCompletedEventArgs instance containg event data</param>
        private void StockClass_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before any selection change below, because those setters may start another
            // update.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= this.StockClass_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var retAbLoc = JsonConvert.DeserializeObject<StockClass>(e.Result);
                // StockClass takes the server's version even when that version carries errors, so
                // the user still sees what was sent back.
                this.StockClass = retAbLoc;
                if (retAbLoc != null)
                {
                    if (!retAbLoc.HasErrors)
                    {
                        //StockClass has been saved successfully so set the original stock class 
                        //object
                      
                        this.OrigStockClass = JsonConvert.DeserializeObject<StockClass>(e.Result);
                        // Replaces the old entry in the list with a fresh copy of the saved record
                        // at the same position, keeping the grid's order and avoiding shared
                        // references with StockClass and OrigStockClass.
                        int index = this.StockClasses.IndexOf(this.SelectedStockClass);
                        this.StockClasses.RemoveAt(index);
                        var newStockClass = JsonConvert.DeserializeObject<StockClass>(e.Result);
                        this.StockClasses.Insert(index, newStockClass);
                        // A new list is assigned so the setter raises a change; changing the
                        // existing list in place would not.
                        this.StockClasses = this.StockClasses.ToList();
                        // Pointing the selection at the replacement item matters because the old
                        // item is no longer in the list; since StockClass and OrigStockClass now
                        // match, the setter takes this without a prompt.
                        this.SelectedStockClass = newStockClass;
                        // A pending animal type switch is applied after the record is saved, which
                        // then reloads the list for the new type.
                        if (this.newAnimalTypeSelection != null)
                        {
                            this.SelectedAnimalType = this.newAnimalTypeSelection;
                            this.newAnimalTypeSelection = null;
                        }

                        // Applied after any animal type switch, so a stock class selection
                        // requested by the user wins over the refresh made above.
                        if (this.newStockClassSelection != null)
                        {
                            this.SelectedStockClass = this.newStockClassSelection;
                            this.newStockClassSelection = null;
                        }
                        MessageBox.Show("Stock Class Updated");
                        // Only a save that began in CloseSave closes the view, and only after the
                        // success message has been acknowledged.
                        if (_closeSave)
                        {
                            this.CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // On a server-side validation failure both selectors are put back and any
                        // pending selections are dropped, so the user stays on the record that
                        // failed.
                        this.ReselectAnimalType();
                        this.ReselectStockClass();
                        _closeSave = false;
                        this.newAnimalTypeSelection = null;
                        this.newStockClassSelection = null;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // Transport or HTTP failures roll back the same way as validation failures, after
                // WebErrorHelper has handled the error.
                this.ReselectAnimalType();
                this.ReselectStockClass();
                _closeSave = false;
                this.newAnimalTypeSelection = null;
                this.newStockClassSelection = null;
            }
            wc.Dispose();
        }

        /// <summary>
        /// Raised only from StockClass_wc_uploadStringCompleted, after a save that CloseSave
        /// started succeeds.
        /// </summary>
        public event EventHandler CloseView;
        /// <summary>
        /// Method to save the StockClass details
        /// </summary>
        private void AddStockClass()
        {
            // Called from AddCommand and from CloseSave when the record has no stored ID yet.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            //create a webclient object and subscribe to the uploadstringcompleted method
            var wc = WebFactory.ReturnWebClient();
            
            wc.UploadStringCompleted += this.addStockClass_wc_uploadStringCompleted;
            // Sends the new record; the server's reply, carrying the assigned ID or validation
            // errors, becomes the new StockClass.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addStockClass/"), JsonConvert.SerializeObject(this.StockClass));
        }
        /// <summary>
        /// Method invoked when the wc_uploadStringCompleted event fires
        /// </summary>
        /// <param name="sender">The WebClient that raised the event</param>
        /// <param name="e">UploadStringCompletedEventArgs instance containg event data</param>
        private void addStockClass_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Unlike the update path, this does not refresh the list or check _closeSave; callers
            // learn of success through StockClassAdded.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= this.addStockClass_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var newStockClass = JsonConvert.DeserializeObject<StockClass>(e.Result);
                this.StockClass = newStockClass;
                // A null result or one with HasErrors leaves OrigStockClass unchanged, so
                // HasChanges still reports the unsaved record.
                if (this.StockClass != null && !this.StockClass.HasErrors)
                {
                    // A second copy is taken from the same JSON, so the new baseline matches the
                    // saved record without sharing its instance.
                    this.OrigStockClass = JsonConvert.DeserializeObject<StockClass>(e.Result);
                    if (this.StockClassAdded != null)
                    {
                        //The stock class must have been saved successfully so invoke the
                        //event so listeners can update as necessary.
                        this.StockClassAdded(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Raised only after an add that the server accepted without errors.
        /// </summary>
        public event EventHandler StockClassAdded;

        /// <summary>
        /// Disposes the seven commands created in SetupCommands; web clients still running are not
        /// touched here, since each one is disposed by its own completion handler.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                this.UpdateCommand.Dispose();
                this.AddCommand.Dispose();
                this.LaterSortCommand.Dispose();
                this.EarlierSortCommand.Dispose();
                this.SaveAllCommand.Dispose();
                this.AddNewWindowCommand.Dispose();
                this.ChangeOrderCommand.Dispose();
            }
        }
        #endregion

    }

}
