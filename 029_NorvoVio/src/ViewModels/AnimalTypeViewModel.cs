/*
 * A view model for editing animal type lookup records through a web API. The list loads when the
 * view model is built, and picking an entry fetches the full record twice: once into AnimalType
 * for editing and once into OrigAnimalType as a baseline, which ChangeTrackingHelper compares to
 * detect edits. Updates and adds upload the record as JSON, and their completion handlers put the
 * server's copy back into the list, reset the baseline and reselect. If the selection changes
 * while there are unsaved edits, the user is prompted; Yes defers the switch through
 * newAnimalTypeSelection until the update completes. CloseSave and _closeSave let a close request
 * save first, and a successful update then raises CloseView.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows.Threading;
using RalreTra.ViewModels;
using ValvaRex.Validation;
using ObvoTia;
using ObvoTia.Helpers;
using NorvoVio.Models;
using NorvoVio.Helpers;
using NorvoVio.TableMaintenanceWindows;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Threading;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class AnimalTypeViewModel : ViewModelBase
    {

        #region constructor
        /// <summary>
        /// Commands are wired before the list load starts. The list arrives later, in the download
        /// completion, so AnimalTypes stays null until then.
        /// </summary>
        public AnimalTypeViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
        }
        #endregion

        #region properties
        /// <summary>
        /// True from the start of an update upload until its completion handler runs;
        /// UpdateAnimalType and CloseSave refuse to proceed while it is set.
        /// </summary>
        private bool _IsSaving;
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Gets or sets the AddNewWindowCommand property value.
        /// </summary>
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
        /// anything added there appears.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            AddAnimalTypeWindow win = new AddAnimalTypeWindow();
            win.ShowDialog();
            LoadAnimalTypes();
        }

        private bool _closeSave = false;
        /// <summary>
        /// Returns true when the view may close now. Example: with unsaved edits, No returns true
        /// and drops the edits, while Yes starts a save and returns false. The close then comes
        /// later through CloseView from the update completion. Any other prompt result also returns
        /// false.
        /// </summary>
        public Boolean CloseSave()
        {
            if (IsSaving)
            {
                System.Windows.MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            if (this.HasChanges())
            {
                MessageBoxResult result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    // This marks the save that follows as coming from a close request.
                    _closeSave = true;

                    // An ID of zero or below marks a record the server has not stored yet, so it
                    // is added instead of updated.
                    if (AnimalType.AnimalTypeID <= 0)
                    {
                        AddAnimalType();
                    }
                    else
                    {
                        UpdateAnimalType();
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The comparison relies on OrigAnimalType and AnimalType being separate objects built from
        /// the same response.
        /// </summary>
        public Boolean HasChanges()
        {
            return ChangeTrackingHelper.HasChanges<AnimalType>(OrigAnimalType, AnimalType);
        }

        private RelayCommand _UpdateCommand;
        /// <summary>
        /// Gets or sets the UpdateCommand property value.
        /// </summary>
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
        /// The RelayCommand was created without a can-execute predicate, so the command stays
        /// enabled and the check is made here, with a message instead of a disabled button.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateAnimalType();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }
        }

        private void LoadLookups()
        {
            LoadAnimalTypes();
        }

        /// <summary>
        /// Each load uses its own WebClient, and the completion handler detaches itself and
        /// disposes that client.
        /// </summary>
        private void LoadAnimalTypes()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_animalTypes_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/animaltypes/"));
        }

        private void wc_animalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_animalTypes_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The whole collection is replaced on success; on error the previous collection
                // stays in place.
                AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Does nothing while the selection is null, so clearing the selection never starts a
        /// request.
        /// </summary>
        private void LoadAnimalType()
        {
            if (SelectedAnimalType == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(AnimalTypes_wc_DownloadStringCompleted);
            // The record is requested by the selected entry's ID, with the query parameter named
            // exactly as written here.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AnimalType/?animaTypeID=" + SelectedAnimalType.AnimalTypeID.ToString()));
        }

        private void AnimalTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= AnimalTypes_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The response is deserialized twice so the edited record and the baseline never
                // share an instance; with one shared object HasChanges would compare an object
                // with itself.
                AnimalType animal_type = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                OrigAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                AnimalType = animal_type;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }



        private AnimalTypeCollection _AnimalTypes;
        /// <summary>
        /// Gets or sets the AnimalTypes property value.
        /// </summary>
        public AnimalTypeCollection AnimalTypes
        {
            get
            {
                return _AnimalTypes;
            }
            set
            {
                if (!object.Equals(value, AnimalTypes))
                {
                    _AnimalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        /// <summary>
        /// Derived from AnimalType, so its change notification is raised from the AnimalType
        /// setter.
        /// </summary>
        public Boolean AnimalTypeSelected
        {
            get
            {
                return AnimalType != null;
            }
        }


        private AnimalType _animalType;

        /// <summary>
        /// Gets or sets the AnimalType property value.
        /// </summary>
        public AnimalType AnimalType
        {
            get
            {
                return _animalType;
            }
            set
            {
                if (!object.Equals(value, AnimalType))
                {
                    _animalType = value;
                    RaisePropertyChanged(() => AnimalType);
                    RaisePropertyChanged(() => AnimalTypeSelected);
                }
            }
        }

        /// <summary>
        /// Used for comparing to determine if there has been any changes to the data.
        /// An update is only sent to the server when is a difference detected between the data.
        /// </summary>
        private AnimalType _origAnimalType;

        /// <summary>
        /// Gets or sets the origAnimalType property value.
        /// </summary>
        public AnimalType OrigAnimalType
        {
            get
            {
                return _origAnimalType;
            }
            set
            {
                if (!object.Equals(value, OrigAnimalType))
                {
                    _origAnimalType = value;
                    RaisePropertyChanged(() => OrigAnimalType);
                }
            }
        }


        private AnimalType _selectedAnimalType;

        /// <summary>
        /// Gets or sets the selected selectedAnimalType property value.
        /// </summary>
        public AnimalType SelectedAnimalType
        {
            get
            {
                return _selectedAnimalType;
            }
            set
            {
                // Four outcomes. With no current selection, or no unsaved edits, the new value is
                // taken and loaded. Otherwise the user is prompted. Example: record A is edited
                // and B is picked, then Yes: the field stays A, B waits in newAnimalTypeSelection,
                // and the update starts. After it succeeds, the baseline matches, so assigning B
                // passes the no-changes branch and loads B. Cancel restores the combo box's
                // display through ReselectAnimalType.
                if (!object.Equals(value, SelectedAnimalType))
                {

                    if (SelectedAnimalType == null)
                    {
                        _selectedAnimalType = value;
                        RaisePropertyChanged(() => SelectedAnimalType);
                        LoadAnimalType();
                    }
                    else if (SelectedAnimalType != null && !HasChanges())
                    {
                        _selectedAnimalType = value;
                        RaisePropertyChanged(() => SelectedAnimalType);
                        LoadAnimalType();
                    }
                    else
                    {
                        MessageBoxResult result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            _selectedAnimalType = value;
                            RaisePropertyChanged(() => SelectedAnimalType);
                            LoadAnimalType();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            newAnimalTypeSelection = value;
                            UpdateAnimalType();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectAnimalType();
                        }

                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds a selection requested while a prompted save is running; the update completion
        /// consumes it and clears it.
        /// </summary>
        private AnimalType newAnimalTypeSelection;

        /// <summary>
        /// This forces the combo box to reset it current selection.
        /// </summary>
        private void ReselectAnimalType()
        {
            // Writes the backing field directly, so the setter's prompt and load are skipped. The
            // null notification, then the delayed notification after a 125 ms sleep, make a combo
            // box that already shows the user's rejected pick redraw the kept selection.
            var savedSelectAnimalType = SelectedAnimalType;
            _selectedAnimalType = null;
            RaisePropertyChanged(() => SelectedAnimalType);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += ((s, e) =>
            {
                Thread.Sleep(125);
            });
            // The restore runs in RunWorkerCompleted, which BackgroundWorker raises on the context
            // the worker was started from.
            bw.RunWorkerCompleted += ((s, e) =>
            {
                _selectedAnimalType = savedSelectAnimalType;
                RaisePropertyChanged(() => SelectedAnimalType);
            });
            bw.RunWorkerAsync();
        }

        #region update

        private void UpdateAnimalType()
        {
            if (IsSaving)
            {
                System.Windows.MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the upload starts and cleared first thing in the completion handler, so a
            // second save cannot overlap this one.
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(animalType_wc_uploadStringCompleted);
            // The edited AnimalType is sent, not the list entry.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateAnimalType/"), JsonConvert.SerializeObject(AnimalType));
        }

        private void animalType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before any branch, error paths included, so a failed save does not block
            // later saves.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= animalType_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                AnimalType newAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);

                // The server's copy replaces the edited record even when it reports errors, so the
                // record shows what came back.
                AnimalType = newAnimalType;

                // If the response deserializes to null, only the flags below are reset and the
                // client is disposed.
                if (AnimalType != null)
                {
                    if (!AnimalType.HasErrors)
                    {
                        MessageBox.Show("AnimalType Updated");
                        // The baseline is refreshed from the same response, so HasChanges is false
                        // from here on.
                        OrigAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);

                        // The list entry, found by its ID, is replaced at the same position with a
                        // fresh copy of the saved values. This keeps the list's order.
                        int index = AnimalTypes.IndexOf(AnimalTypes.FirstOrDefault(a => a.AnimalTypeID == newAnimalType.AnimalTypeID));
                        // Example: the entry with ID 7 sits at position 2, so it is removed and
                        // the new copy goes back into position 2. When no entry matches, the index
                        // is below zero and the copy is appended at the end.
                        if (index >= 0)
                            AnimalTypes.RemoveAt(index);
                        else
                            index = AnimalTypes.Count;
                        // A third deserialization keeps the list entry apart from the record being
                        // edited, so unsaved edits do not show in the list.
                        AnimalType newAnimalSelection = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                        AnimalTypes.Insert(index, newAnimalSelection);
                        // OrigAnimalType is refreshed before this line because the
                        // SelectedAnimalType setter calls HasChanges to decide whether to prompt.
                        // A switch asked for before Yes takes the place of the reselect, so only
                        // one load is started.
                        if (newAnimalTypeSelection == null)
                        {
                            SelectedAnimalType = newAnimalSelection;
                        }
                        else
                        {
                            SelectedAnimalType = newAnimalTypeSelection;
                            newAnimalTypeSelection = null;
                        }

                        // Only a save started from CloseSave closes the view, and only after the
                        // list and the selection have been refreshed.
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The server rejected the record, so the combo box is put back on the
                        // current selection and any pending switch is dropped.
                        ReselectAnimalType();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                // Transport or server failures go to the shared error helper, and the selection
                // display is then restored.
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectAnimalType();
            }
            // The close request and a pending selection are cleared after every completion, so a
            // later ordinary save does not close the view or switch to a stale selection.
            _closeSave = false;
            newAnimalTypeSelection = null;
            wc.Dispose();
        }

        public event EventHandler CloseView;

        #endregion

        #region add
        /// <summary>
        /// Unlike the update path, this path neither checks nor sets IsSaving.
        /// </summary>
        private void AddAnimalType()
        {
            if (AnimalType == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addanimaltype_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addAnimalType/"), JsonConvert.SerializeObject(AnimalType));
        }

        private void addanimaltype_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addanimaltype_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                AnimalType newAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                // The server's copy replaces the edited record whether or not it reports errors.
                AnimalType = newAnimalType;

                // AnimalTypes can still be null if the initial list load has not completed; then
                // no entry is added and nothing is selected.
                if (AnimalTypes != null && AnimalType != null && !AnimalType.HasErrors)
                {
                    // The baseline is refreshed before the selection changes, so the
                    // SelectedAnimalType setter sees no changes and loads the new record by its
                    // server-assigned ID without prompting.
                    OrigAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                    AnimalType newAnimalSelection = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                    AnimalTypes.Add(newAnimalSelection);
                    SelectedAnimalType = newAnimalSelection;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

            // AnimalTypeAdded fires only on success, judged from the record the server returned,
            // and only after the client has been disposed.
            if (e.Error == null && AnimalType != null && !AnimalType.HasErrors)
            {
                if (AnimalTypeAdded != null)
                {
                    AnimalTypeAdded(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler AnimalTypeAdded;
        #endregion

        /// <summary>
        /// Both commands are disposed only on the managed path; when disposing is false nothing is
        /// released here.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }
    }
}
