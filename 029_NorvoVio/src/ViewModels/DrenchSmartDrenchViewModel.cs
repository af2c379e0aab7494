/*
 * View model for a maintenance screen that lists an agent's drench records, loads one record for
 * editing, and adds or updates records through a web API. The constructor creates three commands
 * and starts async downloads of the record list and the animal types. Choosing a list item
 * downloads that record twice, into DrenchSmartDrench for editing and into OrigDrenchSmartDrench
 * as a baseline, and HasChanges compares the two. Adds and updates share the IsSaving flag, so
 * only one upload runs at a time. The fields _closeSave and newDrenchSmartDrenchSelection carry
 * the user's choice from a save prompt into the upload completion handlers, which act on it and
 * then reset it.
 */
using System;
using System.Net;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using Newtonsoft.Json;

using RalreTra.ViewModels;
using RalreTra.Shared;

using ObvoTia.Helpers;

using NorvoVio.TableMaintenanceWindows;
using NorvoVio.Models;
using NorvoVio.Helpers;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Each request creates its own WebClient from WebFactory, and its completion handler detaches
    /// itself from that client before reading the result.
    /// </summary>
    public class DrenchSmartDrenchViewModel : ViewModelBase
    {
        /// <summary>
        /// Scopes the list query and is stamped on new records, so every record created here
        /// belongs to this agent.
        /// </summary>
        private int AgentID;

        /// <summary>
        /// True from the start of an upload until its completion handler runs; the save paths and
        /// CloseSave refuse to proceed while it is set.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _AddCommand;
        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Set by CloseSave before prompting and read by both upload handlers; each handler clears
        /// it on every path that reaches its end.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;
        private DrenchSmartDrenchCollection _DrenchSmartDrenches;
        private DrenchSmartDrench _DrenchSmartDrench;
        /// <summary>
        /// Baseline for change detection, filled from the same server response as the edited copy
        /// but as a separate object.
        /// </summary>
        private DrenchSmartDrench _origDrenchSmartDrench;
        /// <summary>
        /// Item the user tried to switch to before answering Yes to the save prompt; the update
        /// handler selects it only after the save succeeds.
        /// </summary>
        private DrenchSmartDrench newDrenchSmartDrenchSelection;
        /// <summary>
        /// The list item bound to the selector, while DrenchSmartDrench holds the full record
        /// downloaded for it.
        /// </summary>
        private DrenchSmartDrench _selectedDrenchSmartDrench;
        private String _DrenchName;
        private AnimalTypeCollection _animalTypes;
        private AnimalType _selectedAnimalType;

        /// <summary>
        /// Both loads are asynchronous, so DrenchSmartDrenches and AnimalTypes stay null until
        /// their responses arrive.
        /// </summary>
        public DrenchSmartDrenchViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }

        private void SetupCommands()
        {
            // Commands take only an execute delegate; each execute method runs its own check and
            // shows a message when the action is not possible.
            this.UpdateCommand = new RelayCommand(this.UpdateCommandExecute);
            this.AddNewWindowCommand = new RelayCommand(this.AddNewWindowCommandExecute);
            this.AddCommand = new RelayCommand(this.AddCommandExecute);
        }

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

        /// <summary>
        /// Null and empty both fail, while a name made only of spaces counts as entered.
        /// </summary>
        private Boolean AddCommandCanExecute()
        {
            return (String.IsNullOrEmpty(DrenchName) == false);
        }

        private void AddCommandExecute()
        {
            // The name is checked when the command runs. A blank or missing name shows a message
            // instead of sending a request; an entered one becomes a new drench for this agent,
            // which AddDrenchSmartDrench posts.
            if (AddCommandCanExecute())
            {
                // Replaces the edited record with one holding only the name and agent and leaves
                // OrigDrenchSmartDrench untouched.
                DrenchSmartDrench = new DrenchSmartDrench { DrenchName = DrenchName, AgentID = AgentID };
                AddDrenchSmartDrench();
            }
            else
            {
                MessageBox.Show("Please enter a drench name.");
            }
        }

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
        /// ShowDialog blocks until the add window closes, and the list is then downloaded again so
        /// records added there appear.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            AddDrenchSmartDrenchWindow win = new AddDrenchSmartDrenchWindow(AgentID);
            win.ShowDialog();
            LoadDrenchSmartDrenches();
        }

        /// <summary>
        /// Returns true only when the view may close at once. Traced: no changes gives true; No
        /// gives true; Yes starts a save and gives false; any other answer clears _closeSave and
        /// gives false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            // Tells the update and add completion handlers to raise CloseView once the save
            // finishes.
            _closeSave = true;

            if (HasChanges() == false)
            {
                return true;
            }

            var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
            {
                return true;
            }
            else if (result == MessageBoxResult.Yes)
            {
                // An ID of zero or below marks a record the server has not stored yet, so it is
                // added rather than updated.
                if (DrenchSmartDrench.DrenchSmartDrenchID <= 0)
                {
                    AddDrenchSmartDrench();
                }
                else
                {
                    UpdateDrenchSmartDrench();
                }
            }
            else
            {
                _closeSave = false;
            }

            // Returning false keeps the view open for Cancel and while a save runs. After a
            // successful save, the close comes from CloseView instead.
            return false;
        }

        public bool HasChanges()
        {
            // What counts as a change is decided by ChangeTrackingHelper, comparing the baseline
            // with the edited copy.
            return ChangeTrackingHelper.HasChanges(OrigDrenchSmartDrench, DrenchSmartDrench);
        }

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

        /// <summary>
        /// Determines if Update command can execute
        /// </summary>
        /// <returns>False if Update not possible.</returns>
        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        /// <summary>
        /// Runs Update command.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateDrenchSmartDrench();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }
        }

        /// <summary>
        /// The two requests are independent, and their responses can arrive in either order.
        /// </summary>
        private void LoadLookups()
        {
            LoadDrenchSmartDrenches();
            LoadAnimalTypes();
        }

        private void LoadDrenchSmartDrenches()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_DrenchSmartDrenches_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/DrenchSmartDrenches/?AgentID=" + AgentID.ToString()));
        }

        void wc_DrenchSmartDrenches_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender; ;
            wc.DownloadStringCompleted -= wc_DrenchSmartDrenches_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The whole collection is replaced, and bindings are notified only when the new
                // value differs by Equals.
                DrenchSmartDrenches = JsonConvert.DeserializeObject<DrenchSmartDrenchCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Does nothing without a selection; otherwise it requests the selected item's full record
        /// by its ID.
        /// </summary>
        void LoadDrenchSmartDrench()
        {
            if (SelectedDrenchSmartDrench == null)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += DrenchSmartDrenches_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/DrenchSmartDrench/?DrenchSmartDrenchID=" + SelectedDrenchSmartDrench.DrenchSmartDrenchID.ToString()));
        }

        private void DrenchSmartDrenches_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender; ;
            wc.DownloadStringCompleted -= DrenchSmartDrenches_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Deserializing the same text twice gives two independent objects, so edits to the
                // working copy never reach the baseline.
                DrenchSmartDrench DrenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                OrigDrenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                this.DrenchSmartDrench = DrenchSmartDrench;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public DrenchSmartDrenchCollection DrenchSmartDrenches
        {
            get
            {
                return _DrenchSmartDrenches;
            }
            set
            {
                if (!Object.Equals(value, DrenchSmartDrenches))
                {
                    _DrenchSmartDrenches = value;
                    RaisePropertyChanged(() => DrenchSmartDrenches);
                }
            }
        }

        /// <summary>
        /// Read-only flag for the view, re-announced by the DrenchSmartDrench setter whenever the
        /// record changes.
        /// </summary>
        public bool DrenchSmartDrenchSelected
        {
            get
            {
                return (DrenchSmartDrench != null);
            }
        }

        public DrenchSmartDrench DrenchSmartDrench
        {
            get
            {
                return _DrenchSmartDrench;
            }
            set
            {
                if (object.Equals(value, DrenchSmartDrench) == false)
                {
                    _DrenchSmartDrench = value;
                    RaisePropertyChanged(() => DrenchSmartDrench);
                    // Raised here because DrenchSmartDrenchSelected is computed from this property
                    // and has no setter of its own.
                    RaisePropertyChanged(() => DrenchSmartDrenchSelected);
                }
            }
        }

        public DrenchSmartDrench OrigDrenchSmartDrench
        {
            get { return _origDrenchSmartDrench; }
            set
            {
                if (object.Equals(value, OrigDrenchSmartDrench) == false)
                {
                    _origDrenchSmartDrench = value;
                    RaisePropertyChanged(() => OrigDrenchSmartDrench);
                }
            }
        }

        public DrenchSmartDrench SelectedDrenchSmartDrench
        {
            get
            {
                return _selectedDrenchSmartDrench;
            }
            set
            {
                if (object.Equals(value, SelectedDrenchSmartDrench) == false)
                {
                    // Switching is free when nothing was selected or there are no unsaved edits;
                    // otherwise the user is asked first.
                    if (SelectedDrenchSmartDrench == null || HasChanges() == false)
                    {
                        _selectedDrenchSmartDrench = value;
                        RaisePropertyChanged(() => SelectedDrenchSmartDrench);
                        LoadDrenchSmartDrench();
                    }
                    else
                    {
                        var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (result == MessageBoxResult.No)
                        {
                            _selectedDrenchSmartDrench = value;
                            RaisePropertyChanged(() => SelectedDrenchSmartDrench);
                            LoadDrenchSmartDrench();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // The backing field keeps the old item for now; the update handler
                            // selects this one after the save succeeds.
                            newDrenchSmartDrenchSelection = value;
                            UpdateDrenchSmartDrench();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            // The bound control already shows the new item, so the old selection
                            // is pushed back to it.
                            ReselectDrenchSmartDrench();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the change once with null and again, about 125 ms later, with the previous item,
        /// so the control is told of two distinct values and ends on the kept one.
        /// </summary>
        private void ReselectDrenchSmartDrench()
        {
            var currDrenchSmartDrench = SelectedDrenchSmartDrench;
            _selectedDrenchSmartDrench = null;
            RaisePropertyChanged(() => SelectedDrenchSmartDrench);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                // The wait runs on a worker thread so the UI stays responsive; RunWorkerCompleted
                // is raised back on the thread that started the worker.
                System.Threading.Thread.Sleep(125);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                _selectedDrenchSmartDrench = currDrenchSmartDrench;
                RaisePropertyChanged(() => SelectedDrenchSmartDrench);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Text typed for a new record; only AddCommandExecute reads it.
        /// </summary>
        public String DrenchName
        {
            get { return _DrenchName; }
            set
            {
                if (!Object.Equals(value, DrenchName))
                {
                    _DrenchName = value;
                    RaisePropertyChanged(() => DrenchName);
                }
            }
        }

        public AnimalTypeCollection AnimalTypes
        {
            get { return _animalTypes; }
            set
            {
                if (object.Equals(value, AnimalTypes) == false)
                {
                    _animalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        public AnimalType SelectedAnimalType
        {
            get { return _selectedAnimalType; }
            set
            {
                if (object.Equals(value, SelectedAnimalType) == false)
                {
                    _selectedAnimalType = value;
                    RaisePropertyChanged(() => SelectedAnimalType);
                }
            }
        }

        private void LoadAnimalTypes()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += animaltypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AnimalTypes/"));
        }

        private void animaltypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= animaltypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
                // An existing animal type selection is matched to the selected record's
                // AnimalTypeID. Example: ID 3 with a matching entry selects that entry; ID 3 with
                // no match, or ID 0, selects the first type. With no current selection, none is
                // set.
                if (SelectedAnimalType != null)
                {
                    var animalTypeId = SelectedDrenchSmartDrench.AnimalTypeID;
                    if (animalTypeId > 0)
                    {
                        var animalType = from v in AnimalTypes where v.AnimalTypeID == animalTypeId select v;
                        if (animalType.Any())
                        {
                            SelectedAnimalType = animalType.First();
                        }
                        else if (AnimalTypes.Any())
                        {
                            SelectedAnimalType = AnimalTypes.First();
                        }
                    }
                    else if (AnimalTypes.Any())
                    {
                        SelectedAnimalType = AnimalTypes.First();
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// IsSaving is set before the request and cleared in the completion handler, so a second
        /// call meanwhile only shows a message.
        /// </summary>
        private void UpdateDrenchSmartDrench()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += DrenchSmartDrench_wc_uploadStringCompleted;
            // The whole edited record is serialized and posted as JSON.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateDrenchSmartDrench/"), JsonConvert.SerializeObject(DrenchSmartDrench));
        }

        private void DrenchSmartDrench_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so that later save attempts are allowed whatever path the rest of the
            // handler takes.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= DrenchSmartDrench_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                DrenchSmartDrench DrenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                // The server's reply becomes the edited record even when it has errors, so its
                // error state reaches the view.
                this.DrenchSmartDrench = DrenchSmartDrench;
                if (DrenchSmartDrench != null)
                {
                    if (!DrenchSmartDrench.HasErrors)
                    {
                        // The baseline is reset only after an error-free save, which leaves
                        // HasChanges reporting any edits that failed.
                        OrigDrenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                        // The saved record replaces the list item with the same ID at the same
                        // place. Example: IDs 4, 7, 9 and saved ID 7 give index 1, which is
                        // removed and refilled; an ID not in the list makes the copy go on at the
                        // end.
                        int index = DrenchSmartDrenches.IndexOf(DrenchSmartDrenches.FirstOrDefault(d => d.DrenchSmartDrenchID == DrenchSmartDrench.DrenchSmartDrenchID));
                        if (index >= 0)
                        {
                            DrenchSmartDrenches.RemoveAt(index);
                        }
                        else
                        {
                            index = DrenchSmartDrenches.Count;
                        }

                        // A third deserialization keeps the list item separate from both the
                        // edited copy and the baseline.
                        var newDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                        DrenchSmartDrenches.Insert(index, newDrench);
                        // A pending switch chosen from the save prompt wins over reselecting the
                        // just-saved record, so only one record load is started.
                        if (newDrenchSmartDrenchSelection == null)
                        {
                            // Goes through the setter, which starts a fresh download of the record
                            // when the value differs from the current selection.
                            SelectedDrenchSmartDrench = newDrench;
                        }
                        else
                        {
                            SelectedDrenchSmartDrench = newDrenchSmartDrenchSelection;
                            newDrenchSmartDrenchSelection = null;
                        }
                        if (_closeSave)
                        {
                            // The close is raised before the success message is shown.
                            CloseView(this, EventArgs.Empty);
                        }
                        MessageBox.Show("DS Drench updated successfully", "Successful Update");
                    }
                    else
                    {
                        // On server errors the view stays open and the list shows the previously
                        // selected item again.
                        ReselectDrenchSmartDrench();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // A failed request also puts the previous selection back in the selector.
                ReselectDrenchSmartDrench();
            }
            // Both fields are reset here so a later save neither closes the view nor switches
            // selection by mistake.
            _closeSave = false;
            newDrenchSmartDrenchSelection = null;
            wc.Dispose();
        }

        /// <summary>
        /// Raised by the upload handlers when a save started from CloseSave finishes without
        /// errors.
        /// </summary>
        public event EventHandler CloseView;
        
        /// <summary>
        /// Posts the current DrenchSmartDrench, either the one built by AddCommandExecute or an
        /// unsaved record from CloseSave, under the same IsSaving guard as updates.
        /// </summary>
        private void AddDrenchSmartDrench()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addDrenchSmartDrench_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addDrenchSmartDrench/"), JsonConvert.SerializeObject(DrenchSmartDrench));
        }

        private void addDrenchSmartDrench_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addDrenchSmartDrench_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                DrenchSmartDrench DrenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                // Unlike the update handler, this one leaves DrenchSmartDrenches as it is and only
                // resets the edited copy and the baseline from the reply.
                this.DrenchSmartDrench = DrenchSmartDrench;
                OrigDrenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);
                // Closing needs a parsed reply without errors and a save that was started from
                // CloseSave.
                if (_closeSave && DrenchSmartDrench != null && !DrenchSmartDrench.HasErrors)
                {
                    CloseView(this, EventArgs.Empty);
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            _closeSave = false;
            wc.Dispose();
        }

        /// <summary>
        /// The three commands created in SetupCommands are disposed only when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }
    }
}
