/*
 * Runs a drench maintenance screen for one agent. It fetches the agent's drench list from the
 * lookup-maintenance web API, loads the full record of the selected drench, and posts adds and
 * updates back. Each loaded or saved drench is deserialized twice from the same reply, giving an
 * edited copy in Drench and a baseline in OrigDrench. HasChanges compares the two and decides when
 * to prompt before switching selection or closing. Every web call is an asynchronous WebClient
 * call whose completion handler unhooks itself and disposes the client. The handlers also read the
 * _closeSave and newDrenchSelection fields, set by CloseSave and the SelectedDrench setter, to
 * decide what follows a save.
 */
using System;
using System.Linq;
using RalreTra.ViewModels;
using NorvoVio.Models;
using RalreTra.ExtensionMethods;
using System.ComponentModel;
using RalreTra.Shared;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using NorvoVio.Helpers;
using System.Net;
using System.Windows;
using System.Threading;
using RalreTra.Controls;
using NorvoVio.TableMaintenanceWindows;

namespace NorvoVio.ViewModels
{
    public class DrenchViewModel : ViewModelBase
    {
        /// <summary>
        /// The agent whose drenches are listed; it goes into the list request and is stamped on
        /// each new drench.
        /// </summary>
        int AgentID;
        bool _IsSaving;
        /// <summary>
        /// The list request only starts here, and Drenches stays null until
        /// wc_Drenches_DownloadStringCompleted runs.
        /// </summary>
        public DrenchViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }

        void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            DrenchChemicalCommand = new RelayCommand(DrenchChemicalCommandExecute);
        }

        /// <summary>
        /// Set from the start of an upload until its completion handler runs; UpdateDrench,
        /// AddDrench and CloseSave all refuse to go on while it is true.
        /// </summary>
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

        private RelayCommand _DrenchChemicalCommand;

        public RelayCommand DrenchChemicalCommand
        {
            get { return _DrenchChemicalCommand; }
            set
            {
                _DrenchChemicalCommand = value;
                RaisePropertyChanged(() => DrenchChemicalCommand);
            }
        }

        /// <summary>
        /// Opens the chemical maintenance window modally for whatever drench is currently in
        /// Drench.
        /// </summary>
        private void DrenchChemicalCommandExecute()
        {
            DrenchChemicalMaintenanceWindow Child = new DrenchChemicalMaintenanceWindow(Drench);
            Child.ShowDialog();
        }
       

        private RelayCommand _AddCommand;

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// Only null or empty fails; a name made of spaces passes.
        /// </summary>
        bool AddCommandCanExecute()
        {
            return !string.IsNullOrEmpty(DrenchName);
        }

        void AddCommandExecute()
        {
            // A null or empty DrenchName shows a prompt instead of posting. Otherwise the entered
            // name becomes a new drench for this agent, which AddDrench posts.
            if (AddCommandCanExecute())
            {
                // OrigDrench is left as it was until the add reply arrives and replaces both
                // copies.
                Drench = new Drench { DrenchName = DrenchName, AgentID = AgentID };
                AddDrench();
            }
            else
            {
               
                MessageBox.Show("Please enter a drench name.");
            }
        }


        private RelayCommand _AddNewWindowCommand;

        public RelayCommand AddNewWindowCommand
        {
            get { return _AddNewWindowCommand; }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        /// <summary>
        /// The window is modal, so the list reload starts only after it closes and picks up any
        /// drench it added.
        /// </summary>
        void AddNewWindowCommandExecute()
        {
              AddDrenchWindow addDrenchWin = new AddDrenchWindow(AgentID);
              addDrenchWin.ShowDialog();
            LoadDrenches();
        }

        bool _closeSave;
        /// <summary>
        /// Returns true when the view may close now and false when it must stay open. With changes
        /// present, No returns true, Yes starts a save and returns false, and any other answer
        /// clears _closeSave and returns false. After Yes the view closes later, and only if the
        /// save's completion handler raises CloseView.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            // Set before the change check, so a save started below knows it came from closing.
            _closeSave = true;
            if (!HasChanges())
                return true;

            MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (Result == MessageBoxResult.No)
                return true;

            if (Result == MessageBoxResult.Yes)
            {
                // A DrenchID of zero or less is treated as never saved, so it is posted as an add
                // rather than an update.
                if (Drench.DrenchID <= 0)
                    AddDrench();
                else
                    UpdateDrench();
            }
            else
                _closeSave = false;

            return false;
        }

        /// <summary>
        /// This result drives the Update command, the close prompt and the selection-change prompt.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges<Drench>(OrigDrench, Drench);
        }

        #region UpdateCommand

        private RelayCommand _UpdateCommand;

        public RelayCommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        /// <summary>
        /// Update posts only when HasChanges is true; otherwise it reports that nothing changed.
        /// </summary>
        bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateDrench();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }
        }
        #endregion UpdateCommand

        void LoadLookups()
        {
            LoadDrenches();
        }

        /// <summary>
        /// Replaces the whole Drenches collection when the reply arrives. For example, AgentID 7
        /// requests api/lookupmaintenance/Drenches/?AgentID=7.
        /// </summary>
        void LoadDrenches()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Drenches_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Drenches/?AgentID=" + AgentID.ToString()));
        }

        /// <summary>
        /// On error Drenches keeps its previous value and the failure goes to WebErrorHelper.
        /// </summary>
        void wc_Drenches_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Drenches_DownloadStringCompleted;

            if (e.Error == null)
            {
                Drenches = Newtonsoft.Json.JsonConvert.DeserializeObject<DrenchCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it fetches the full record by the selected
        /// drench's ID; the list entry itself is never edited, and the fetched record becomes
        /// Drench.
        /// </summary>
        void LoadDrench()
        {
            if (SelectedDrench == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Drenches_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Drench/?DrenchID=" + SelectedDrench.DrenchID.ToString()));
        }

        void Drenches_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Drenches_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // Two deserializations of one reply give two separate objects, so edits to Drench
                // leave the OrigDrench baseline untouched.
                Drench d = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                OrigDrench = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                // The baseline is assigned first, so anything reacting to Drench's change notice
                // already sees the matching OrigDrench.
                Drench = d;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #region Drenches

        private DrenchCollection _drenches;

        public DrenchCollection Drenches
        {
            get { return _drenches; }
            set
            {
                if (!object.Equals(value, Drenches))
                {
                    _drenches = value;
                    RaisePropertyChanged(() => Drenches);
                }
            }
        }

        #endregion Drenches

        /// <summary>
        /// It has no setter; the Drench setter raises its change notice.
        /// </summary>
        public bool DrenchSelected
        {
            get
            {
                return Drench != null;
            }
        }

        #region Drench
        Drench _Drench;
        public Drench Drench
        {
            get { return _Drench; }
            set
            {
                if (!object.Equals(value, Drench))
                {
                    _Drench = value;
                    RaisePropertyChanged(() => Drench);
                    RaisePropertyChanged(() => DrenchSelected);
                }
            }
        }

        #endregion Drench

        #region OrigDrench
        Drench _origDrench;
        public Drench OrigDrench
        {
            get { return _origDrench; }
            set
            {
                if (!object.Equals(value, OrigDrench))
                {
                    _origDrench = value;
                    RaisePropertyChanged(() => OrigDrench);
                }
            }
        }
        #endregion OrigDrench

        #region SelectedDrench

        /// <summary>
        /// Holds a selection made while the Yes answer saves the current drench; the update handler
        /// applies it and clears it.
        /// </summary>
        Drench newDrenchSelection;
        Drench _selectedDrench;
        public Drench SelectedDrench
        {
            get { return _selectedDrench; }
            set
            {
                if (!object.Equals(value, SelectedDrench))
                {
                    // A null SelectedDrench covers the first pick, when nothing was being edited.
                    if (SelectedDrench == null || !HasChanges())
                    {
                        _selectedDrench = value;
                        RaisePropertyChanged(() => SelectedDrench);
                        LoadDrench();
                    }
                    else
                    {
                        MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (Result == MessageBoxResult.No)
                        {
                            _selectedDrench = value;
                            RaisePropertyChanged(() => SelectedDrench);
                            LoadDrench();
                        }
                        else if (Result == MessageBoxResult.Yes)
                        {
                            // The new choice is stored rather than applied, so the selection stays
                            // on the drench being saved until Drench_wc_uploadStringCompleted
                            // switches it.
                            newDrenchSelection = value;
                            UpdateDrench();
                        }
                        else if (Result == MessageBoxResult.Cancel)
                        {
                            // A prompt result other than Yes, No or Cancel changes nothing.
                            ReselectDrench();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection and raises a change notice. A background worker then waits 125 ms,
        /// and its RunWorkerCompleted restores the previous drench and raises the notice again.
        /// Bindings therefore see null followed by the old value rather than an unchanged value.
        /// </summary>
        void ReselectDrench()
        {
            Drench currDrench = SelectedDrench;
            _selectedDrench = null;
            RaisePropertyChanged(() => SelectedDrench);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) => { Thread.Sleep(125); };
            bw.RunWorkerCompleted += (s, e) => { _selectedDrench = currDrench; RaisePropertyChanged(() => SelectedDrench); };
            bw.RunWorkerAsync();

        }

        #endregion SelectedDrench

        #region DrenchName
        private string _DrenchName;

        public string DrenchName
        {
            get { return _DrenchName; }
            set
            {
                if (!object.Equals(value, DrenchName))
                {
                    _DrenchName = value;
                    RaisePropertyChanged(() => DrenchName);
                }
            }
        }
        #endregion DrenchName

        /// <summary>
        /// Posts the whole Drench as JSON. A call while another upload is pending only shows the
        /// wait message.
        /// </summary>
        void UpdateDrench()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            // Set before the request, so this method, AddDrench and CloseSave refuse to start
            // another upload.
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Drench_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateDrench/"), JsonConvert.SerializeObject(Drench));
        }

        void Drench_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first, so every path, including a failed request, frees the next save.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Drench_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                Drench d = JsonConvert.DeserializeObject<Drench>(e.Result);
                // Drench takes the reply before its errors are checked, so an error reply's
                // content is what the editor shows. A null reply leaves Drench null and skips the
                // list and selection steps.
                Drench = d;
                if (d != null)
                {
                    if (d.HasErrors == false)
                    {
                        MessageBox.Show("Drench Updated");
                        OrigDrench = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                        // The row with the saved drench's ID is replaced at the same position by a
                        // third copy, so the list shows the saved values without sharing the edited
                        // instance; a drench not in the list yet is appended.
                        int index = Drenches.IndexOf(Drenches.FirstOrDefault(x => x.DrenchID == d.DrenchID));
                        // For example, a saved drench at list position 3 is removed and its copy
                        // inserted at 3. A missing ID makes FirstOrDefault return null, and
                        // IndexOf then gives -1.
                        if (index >= 0)
                            Drenches.RemoveAt(index);
                        else
                            index = Drenches.Count;
                        Drench newd = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                        Drenches.Insert(index, newd);
                        // With OrigDrench refreshed there are no changes, so the setter switches
                        // without a prompt and reloads the drench from the server: the saved one,
                        // or the one picked before Yes, so only one load is started.
                        if (newDrenchSelection == null)
                            SelectedDrench = newd;
                        else
                        {
                            SelectedDrench = newDrenchSelection;
                            newDrenchSelection = null;
                        }
                        // The close happens only after the list and selection have been refreshed.
                        if (_closeSave)
                            CloseView(this, EventArgs.Empty);
                    }
                    else
                    {
                        // On an error reply the old selection is raised again and any pending
                        // close is dropped.
                        ReselectDrench();
                        _closeSave = false;
                    }
                }
            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
                // After a failed request the selection is raised again, so the drench still being
                // edited is what bindings show.
                ReselectDrench();
            }
            // Cleared on every path so a later ordinary save does not close the view or apply a
            // stale selection.
            _closeSave = false;
            newDrenchSelection = null;
            wc.Dispose();
        }

        /// <summary>
        /// Raised only when a save that CloseSave asked for finishes without errors.
        /// </summary>
        public event EventHandler CloseView;


        /// <summary>
        /// Follows the same IsSaving guard as UpdateDrench but posts to the add endpoint.
        /// </summary>
        void AddDrench()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addDrench_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addDrench/"), JsonConvert.SerializeObject(Drench));
        }

        /// <summary>
        /// On success, Drench and OrigDrench both become copies of the returned drench, so
        /// HasChanges is false after a clean add.
        /// </summary>
        void addDrench_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addDrench_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                Drench d = JsonConvert.DeserializeObject<Drench>(e.Result);
                Drench = d;
                OrigDrench = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

            // This runs after both branches; the event, and a close asked for by CloseSave, only
            // follow a successful upload.
            if (e.Error == null && Drench != null && Drench.HasErrors == false)
            {
                // Listeners are called only when at least one is attached.
                if (DrenchAdded != null)
                    DrenchAdded(this, EventArgs.Empty);
                if (_closeSave)
                    CloseView(this, EventArgs.Empty);
            }
            // Cleared whatever the outcome, so a later save does not close the view.
            _closeSave = false;
        }
        /// <summary>
        /// Raised after a successful add, before any close CloseSave asked for.
        /// </summary>
        public event EventHandler DrenchAdded;

        /// <summary>
        /// Releases the commands only when disposing is true.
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
