/*
 * Backs a WPF view that maintains a mob's individuals through a lookup-maintenance web API.
 * Construction loads the mob list, picking a mob loads its individuals, and picking an individual
 * fetches that record as two separately deserialized copies: Individual for editing and
 * OrigIndividual as the baseline that HasChanges compares against. Every request uses its own
 * WebClient from WebFactory, and its completion handler unsubscribes itself, deserializes the JSON
 * or hands the error to WebErrorHelper, then disposes the client. Changing either selection while
 * edits are pending asks whether to save: Yes parks the new choice until the asynchronous update
 * finishes, and Cancel puts the old highlight back. Adds and updates share the IsSaving flag, and
 * CloseSave with the _closeSave flag lets a closing view wait for its save before CloseView is
 * raised.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NorvoVio.Helpers;
using NorvoVio.Models;
using Newtonsoft.Json;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Net;
using ObvoTia.Helpers;
using NorvoVio.TableMaintenanceWindows;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// The maintenance view and the add dialog opened by AddNewWindowCommand both use this class,
    /// and the dialog gets this same instance as its DataContext.
    /// </summary>
    public class IndividualViewModel : ViewModelBase
    {


        /// <summary>
        /// Set when an add or update upload starts and cleared first thing in its completion
        /// handler; AddIndividual, UpdateIndividual and CloseSave refuse to start another save
        /// while it is true.
        /// </summary>
        bool _IsSaving = false;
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

        #region commands

        /// <summary>
        /// Each RelayCommand here is built with only an execute action, so each Execute method
        /// repeats its own CanExecute check and shows a message instead of the control being
        /// disabled.
        /// </summary>
        RelayCommand _AddCommand;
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
        /// An add needs a name; null, empty or whitespace-only text such as "  " returns false.
        /// </summary>
        bool AddCommandCanExecute()
        {
            if (string.IsNullOrWhiteSpace(IndividualName))
            {
                return false;
            }
            return true;
        }

        void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                // AddIndividual builds the new record from IndividualName, Active and Mob, not
                // from the Individual working copy.
                AddIndividual();
                return;
            }
            MessageBox.Show("No information entered");
        }

        RelayCommand _AddNewWindowCommand;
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

        void AddNewWindowCommandExecute()
        {
            if (AddNewWindowCommandCanExecute())
            {
                // ShowDialog blocks until the dialog closes, and the dialog works against this
                // same view model rather than a fresh one.
                AddIndividualWindow window = new AddIndividualWindow(SelectedMob);
                window.DataContext = this;
                window.ShowDialog();
                // The add completion handler never touches Individuals, so the list is fetched
                // again here to show anything added in the dialog.
                LoadIndividuals();

                return;
            }
            MessageBox.Show("Please select a mob first");
        }

        /// <summary>
        /// A selected mob is required because Mob, which AddIndividual reads, is set from
        /// SelectedMob by LoadMob.
        /// </summary>
        bool AddNewWindowCommandCanExecute()
        {
            if (SelectedMob == null)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Copied into the Active field of each individual that AddIndividual builds.
        /// </summary>
        bool _active;
        public bool Active
        {
            get { return _active; }
            set
            {
                if (value != Active)
                {
                    _active = value;
                    RaisePropertyChanged(() => Active);
                }
            }
        }


        /// <summary>
        /// Set by CloseSave when the user chooses to save on close; the add and update completion
        /// handlers raise CloseView only while it is true, and both clear it at the end whatever
        /// the outcome.
        /// </summary>
        bool _closeSave;
        //Close save gives an option to save changes, and if true represents view should continue to close
        //IF FALSE VIEW SHOULD NOT CLOSE, IF TRUE SHOULD CONTINUE
        public bool CloseSave()
        {
            //if there are active save operations aborts
            if (IsSaving)
            {
                // An upload is already running, so closing is refused rather than starting a
                // second save.
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            // Nothing edited since the last load or save, so the view may close without a prompt.
            if (!HasChanges())
            {
                return true;
            }
            MessageBoxResult messageBoxResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?"
                      , true, true);

            if (messageBoxResult == MessageBoxResult.No)
            {
                return true;
            }
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                //Sets the global close save window variable to true. 
                //If this is set and the save succeeds the view model will  invoke the close windows event.
                _closeSave = true;
                // An ID of zero or less is treated as a record not yet stored, so it goes to
                // addIndividual; any other ID goes to updateIndividual.
                if (Individual.IndividualID <= 0)
                {
                    AddIndividual();
                }
                else
                {
                    UpdateIndividual();
                }
            }
            // Yes also ends here with false: the view stays open until the upload's completion
            // handler raises CloseView, and a failed save leaves it open. Every result other than
            // No keeps the view open.
            return false;
        }

        public bool HasChanges()
        {
            // Individual is the copy the view edits, and OrigIndividual is the copy kept as it was
            // loaded or saved; the comparison itself is left to ChangeTrackingHelper.
            return ChangeTrackingHelper.HasChanges<Individual>(OrigIndividual, Individual);

        }

        RelayCommand _UpdateCommand;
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

        bool UpdateCommandCanExecute()
        {
            // Update is offered only when the working copy differs from its baseline.
            return HasChanges();
        }

        void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateIndividual();
                return;
            }
            MessageBox.Show("No changes detected");
        }
        #endregion

        #region Individuals


        void LoadIndividuals()
        {
            // Both copies are cleared first so nothing from the previous mob stays editable while
            // the new list loads; with no mob the list is cleared as well.
            OrigIndividual = null;
            Individual = null;
            if (SelectedMob == null)
            {
                Individuals = null;
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += MobIndividuals_wc_DownloadStringCompleted;
            // The mob goes out as the MobId query value, and the completion handler replaces
            // Individuals wholesale when the response arrives.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/MobIndividuals/?MobId=" + SelectedMob.MobID.ToString()));

        }



        void MobIndividuals_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= MobIndividuals_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                Individuals = JsonConvert.DeserializeObject<IndividualCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        IndividualCollection _Individuals;
        public IndividualCollection Individuals
        {
            get
            {
                return _Individuals;
            }
            set
            {
                if (!object.Equals(value, Individuals))
                {
                    _Individuals = value;
                    RaisePropertyChanged(() => Individuals);
                }
            }
        }


        /// <summary>
        /// Derived from Individual, so the Individual setter raises this change notification as
        /// well.
        /// </summary>
        public bool IndividualSelected
        {
            get
            {
                return Individual != null;
            }
        }


        Individual _Individual;
        public Individual Individual
        {
            get
            {
                return _Individual;
            }
            set
            {
                if (!object.Equals(value, Individual))
                {
                    _Individual = value;
                    RaisePropertyChanged(() => Individual);
                    RaisePropertyChanged(() => IndividualSelected);
                }
            }
        }


        Individual _OrigIndividual;
        public Individual OrigIndividual
        {
            get
            {
                return _OrigIndividual;
            }
            set
            {
                if (!object.Equals(value, OrigIndividual))
                {
                    _OrigIndividual = value;
                    RaisePropertyChanged(() => OrigIndividual);
                }
            }
        }

        //A variable based data structure allows for us to carry this selection without a view reload.
        private Individual newIndividualSelection = null;

        Individual _SelectedIndividual;
        public Individual SelectedIndividual
        {
            get
            {
                return _SelectedIndividual;
            }
            set
            {
                // Choosing the item that is already selected does nothing.
                if (!object.Equals(value, SelectedIndividual))
                {
                    // The prompt is skipped when nothing was selected before or when the working
                    // copy matches its baseline.
                    if (SelectedIndividual == null || !HasChanges())
                    {
                        _SelectedIndividual = value;
                        RaisePropertyChanged(() => SelectedIndividual);
                        LoadIndividual();
                    }
                    else
                    {
                        // Any result other than Yes, No or Cancel leaves the selection as it was,
                        // with no further action.
                        MessageBoxResult messageBoxResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?"
                            , true, true);
                        if (messageBoxResult == MessageBoxResult.No)
                        {
                            _SelectedIndividual = value;
                            RaisePropertyChanged(() => SelectedIndividual);
                            LoadIndividual();
                        }
                        else if (messageBoxResult == MessageBoxResult.Yes)
                        {
                            // Yes leaves the backing field on the old item and parks the new one;
                            // the update completion handler selects it only if the save succeeds
                            // and drops it otherwise.
                            newIndividualSelection = value;
                            UpdateIndividual();
                        }
                        else if (messageBoxResult == MessageBoxResult.Cancel)
                        {
                            //i.e. DONT SAVE, REMOVE HIGHLIGHT
                            ReselectIndividual();
                        }

                    }
                }
            }
        }

        //Allows us to reselect something and re-trigger the selecteditem change.
        void ReselectIndividual()
        {
            // The backing field is written directly so the setter's prompt and LoadIndividual do
            // not run. Clearing it and raising a change lets the bound control drop the row it
            // just highlighted. After a 125 ms sleep on a worker thread, RunWorkerCompleted runs
            // back on the UI thread it was started from and restores the old item.
            Individual currIndividual = SelectedIndividual;
            _SelectedIndividual = null;
            RaisePropertyChanged(() => SelectedIndividual);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                _SelectedIndividual = currIndividual;
                RaisePropertyChanged(() => SelectedIndividual);
            };
            worker.RunWorkerAsync();
        }



        /// <summary>
        /// Name typed for a new individual; AddCommand requires it and AddIndividual copies it into
        /// the record it sends.
        /// </summary>
        string _IndividualName;
        public string IndividualName
        {
            get
            {
                return _IndividualName;
            }
            set
            {
                if (!object.Equals(value, IndividualName))
                {
                    _IndividualName = value;
                    RaisePropertyChanged(() => IndividualName);
                }
            }
        }


        void LoadIndividual()
        {
            // With nothing selected, the current working copy and baseline stay as they are.
            if (SelectedIndividual == null)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += individuals_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Individual/?selectedIndividualID=" + SelectedIndividual.IndividualID.ToString()));
        }

        void individuals_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= individuals_wc_DownloadStringCompleted;
            if (e.Error == null)
            {


                // The response is deserialized twice so the edited copy and the baseline are
                // separate objects, and edits to Individual leave OrigIndividual untouched.
                Individual ind = JsonConvert.DeserializeObject<Individual>(e.Result);
                OrigIndividual = JsonConvert.DeserializeObject<Individual>(e.Result); ;
                Individual = ind;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion

        #region Mobs

        void LoadMobs()
        {
            // Runs once from the constructor; the list it fills feeds the mob selection.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Mobs_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Mobs/"));
        }

        void LoadMob()
        {
            // Clearing the mob selection clears Mob but leaves the Individuals list as it was.
            if (SelectedMob == null)
            {
                Mob = null;
                return;
            }
            // Mob follows the new selection before the mob's individuals are fetched.
            Mob = SelectedMob;
            LoadIndividuals();
        }

        void wc_Mobs_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Mobs_DownloadStringCompleted;
            if (e.Error == null)
            {
                Mobs = JsonConvert.DeserializeObject<MobCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        MobCollection _Mobs;
        public MobCollection Mobs
        {
            get
            {
                return _Mobs;
            }
            set
            {
                if (!object.Equals(value, Mobs))
                {
                    _Mobs = value;
                    RaisePropertyChanged(() => Mobs);
                }
            }
        }


        /// <summary>
        /// The mob that new individuals are added to; LoadMob sets it from SelectedMob, and the
        /// constructor that takes a mob sets it directly.
        /// </summary>
        Mob _Mob;
        public Mob Mob
        {
            get
            {
                return _Mob;
            }
            set
            {
                if (!object.Equals(value, Mob))
                {
                    _Mob = value;
                    RaisePropertyChanged(() => Mob);
                }
            }
        }

        //A variable based data structure allows for us to carry this selection without a view reload.
        private Mob newMobSelection = null;

        Mob _SelectedMob;
        public Mob SelectedMob
        {
            get
            {
                return _SelectedMob;
            }
            set
            {
                if (!object.Equals(value, SelectedMob))
                {
                    // Same rule as for individuals: there is no prompt when nothing was selected
                    // or nothing was edited.
                    if (SelectedMob == null || !HasChanges())
                    {
                        _SelectedMob = value;
                        RaisePropertyChanged(() => SelectedMob);
                        LoadMob();
                    }
                    else
                    {
                        MessageBoxResult messageBoxResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?"
                            , true, true);
                        if (messageBoxResult == MessageBoxResult.No)
                        {
                            _SelectedMob = value;
                            // No discards the edits: the baseline becomes the very object being
                            // edited, and LoadMob then clears both through LoadIndividuals.
                            OrigIndividual = Individual;
                            RaisePropertyChanged(() => SelectedMob);
                            LoadMob();
                        }
                        else if (messageBoxResult == MessageBoxResult.Yes)
                        {
                            // The mob choice waits in newMobSelection and is applied only if the
                            // update succeeds.
                            newMobSelection = value;
                            UpdateIndividual();
                        }
                        else if (messageBoxResult == MessageBoxResult.Cancel)
                        {
                            //i.e. DONT SAVE, REMOVE HIGHLIGHT
                            ReselectMob();
                        }

                    }

                }
            }
        }

        //Allows us to reselect something and re-trigger the selecteditem change.
        void ReselectMob()
        {
            // Same delayed reselect as ReselectIndividual, writing the backing field so no prompt
            // or reload runs.
            Mob currMob = SelectedMob;
            _SelectedMob = null;
            RaisePropertyChanged(() => SelectedMob);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                _SelectedMob = currMob;
                RaisePropertyChanged(() => SelectedMob);
            };
            worker.RunWorkerAsync();
        }

        #endregion


        void UpdateIndividual()
        {
            // A second save while one is pending is refused with a message; IsSaving is released
            // in the completion handler.
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Individual_wc_uploadStringCompleted;
            // Sends the whole working copy; the server answers with the saved record, which may
            // carry errors.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateIndividual/"), JsonConvert.SerializeObject(Individual));

        }


        private void Individual_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before anything else so that a new save can start whatever this response
            // holds.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Individual_wc_uploadStringCompleted;
            // If Error is null call method to deserialize json string returned from server
            // Error would be null when calling Async method if everything goes well
            if (e.Error == null)
            {
                Individual ind = JsonConvert.DeserializeObject<Individual>(e.Result);
                // Individual takes the returned record whether or not it has errors; a null result
                // skips straight to the cleanup.
                Individual = ind;
                if (ind != null)
                {
                    if (!ind.HasErrors)
                    {
                        // A further deserialization gives the baseline its own instance, so change
                        // tracking restarts from the saved state.
                        OrigIndividual = JsonConvert.DeserializeObject<Individual>(e.Result);
                        MessageBox.Show("Individual Updated");

                        // The list entry, found by ID, is replaced at the same index with its own
                        // freshly deserialized copy; an individual added here is not in the list
                        // yet, so its copy goes at the end, and with no list loaded (a view
                        // model built for a mob) there is none to change. The list, Individual
                        // and OrigIndividual therefore never share an instance.
                        int index = Individuals == null ? -1 : Individuals.IndexOf(Individuals.FirstOrDefault(i => i.IndividualID == ind.IndividualID));
                        Individual tmp = JsonConvert.DeserializeObject<Individual>(e.Result);
                        if (index >= 0)
                        {
                            Individuals.RemoveAt(index);
                            Individuals.Insert(index, tmp);
                        }
                        else if (Individuals != null)
                        {
                            Individuals.Add(tmp);
                        }
                        // Individual and OrigIndividual were just read from the response, so the
                        // selection is moved to the saved copy without loading it again.
                        _SelectedIndividual = tmp;
                        RaisePropertyChanged(() => SelectedIndividual);
                        if (newMobSelection != null)
                        {
                            // Parked choices go through the public setters, which check HasChanges
                            // again against the baseline just saved before loading the new mob or
                            // individual.
                            SelectedMob = newMobSelection;
                            newMobSelection = null;
                        }
                        if (newIndividualSelection != null)
                        {
                            SelectedIndividual = newIndividualSelection;
                            newIndividualSelection = null;
                        }
                        if (_closeSave)
                        {
                            // CloseSave asked for this save, so the view is told to close only now
                            // that it has succeeded.
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The server reported errors: both bound lists get their old highlight
                        // back, the parked selections are dropped by the cleanup below, and the
                        // view stays open.
                        ReselectMob();
                        ReselectIndividual();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                // A transport or server error is reported, and the selections are restored the
                // same way.
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectMob();
                ReselectIndividual();
            }
            // Every outcome ends with no close pending and no parked selection, so a later save
            // cannot act on stale choices.
            _closeSave = false;
            newMobSelection = null;
            newIndividualSelection = null;
            wc.Dispose();
        }

        /// <summary>
        /// Raised after a save that CloseSave requested, for the hosting view to close on.
        /// </summary>
        public event EventHandler CloseView;

        void AddIndividual()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            // The record is built from IndividualName, Active and the current Mob, so Mob must be
            // set. ClientID is sent as null and no IndividualID is assigned here.
            Individual ind = new Individual
            {
                ClientID = null,
                Active = Active,
                MobID = Mob.MobID,
                IndividualName = IndividualName

            };

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addIndividual_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addIndividual/"), JsonConvert.SerializeObject(ind));
        }

        private void addIndividual_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addIndividual_wc_uploadStringCompleted;

            // If Error is null call method to deserialize json string returned from server
            if (e.Error == null)
            {
                // parse json string and get results
                Individual ind = JsonConvert.DeserializeObject<Individual>(e.Result);
                Individual = ind;
                // On success only the events are raised; neither the list nor OrigIndividual is
                // updated here.
                if (Individual.HasErrors == false)
                {
                    // Add was complete
                    if (IndividualAdded != null)
                        IndividualAdded(this, EventArgs.Empty);
                    if (_closeSave && CloseView != null)
                    {
                        CloseView(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // Cleared whatever the result, so a later unrelated save does not close the view.
            _closeSave = false;
            wc.Dispose();
        }

        /// <summary>
        /// Raised after the server accepts a new individual without errors.
        /// </summary>
        public event EventHandler IndividualAdded;

        public void LoadNewIndividual()
        {
            // Gives the view a blank working copy paired with its own empty baseline instance.
            Individual = new Individual();
            OrigIndividual = new Individual();
        }


        #region Constructor

        public IndividualViewModel()
        {
            // The commands exist before the first mob request starts.
            SetupCommands();
            LoadLookups();

        }

        public IndividualViewModel(Mob Mob)
            : this()
        {
            // Sets Mob only, not SelectedMob, so no individuals are loaded and Individuals stays
            // null, while AddIndividual can still add to this mob.
            this.Mob = Mob;
        }

        void LoadLookups()
        {
            LoadMobs();
        }
        void SetupCommands()
        {
            UpdateCommand = new RelayCommand(() => UpdateCommandExecute());
            AddNewWindowCommand = new RelayCommand(() => AddNewWindowCommandExecute());
            AddCommand = new RelayCommand(() => AddCommandExecute());

        }
        #endregion

        protected override void DoDispose(bool disposing)
        {
            // The three commands created in SetupCommands are disposed only on an explicit
            // dispose.
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }

    }
}
