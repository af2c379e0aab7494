/*
 * Maintains one agent's generic points to consider: it loads the agent's list from the web API,
 * loads a chosen point for editing and saves it through add or update endpoints. Edits are
 * detected by comparing the edited object with a separately deserialized original copy. The
 * selection setter, CloseSave and the update completion handler share state: IsSaving lets only
 * one upload run at a time, _closeSave tells the update handler to raise CloseView, and
 * newGenericPointsToConsiderselection holds a pick made in the save prompt until the update
 * finishes. Each web call is an asynchronous WebClient whose completion handler unsubscribes and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using NorvoVio.Helpers;
using NorvoVio.Models;
using RalreTra.Shared;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using ObvoTia.Helpers;

using RalreTra.ViewModels;
using TableMaintenanceWindows = NorvoVio.TableMaintenanceWindows;
using RalreTra.Controls;


namespace NorvoVio.ViewModels
{
    public class GenericPointToConsiderViewModel : ViewModelBase
    {
        #region "Variables"


        /// <summary>
        /// Filters the list request and is passed to the add dialog.
        /// </summary>
        private int AgentID;

        /// <summary>
        /// True from the start of an upload until its completion handler runs; add and update both
        /// refuse to start while it is set.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _AddCommand;
        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Set only by CloseSave before an update, read by the update completion handler and
        /// cleared there whatever the outcome.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;

        private ObservableCollection<GenericPointToConsider> _GenericPointsToConsider;
        private GenericPointToConsider _GenericPointToConsider;

        /// <summary>
        /// A separate deserialization of the same server response, so edits to
        /// GenericPointToConsider leave it untouched for HasChanges to compare against.
        /// </summary>
        private GenericPointToConsider _origGenericPointToConsider;

        /// <summary>
        /// The list item picked while there were unsaved changes and the user chose to save; it is
        /// applied only after the update succeeds.
        /// </summary>
        private GenericPointToConsider newGenericPointsToConsiderselection;
        private GenericPointToConsider _selectedGenericPointToConsider;




        #endregion

        #region "Constructors"


        /// <summary>
        /// Commands are created before the list load starts; the list arrives asynchronously, so
        /// GenericPointsToConsider stays null until the request completes.
        /// </summary>
        public GenericPointToConsiderViewModel(int AgentID)
        {
            this.AgentID = AgentID;


            SetupCommands();
            LoadLookups();
        }



        #endregion

        #region "Setup"

        private void SetupCommands()
        {
            this.UpdateCommand = new RelayCommand(UpdateCommandExecute);
            this.AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            this.AddCommand = new RelayCommand(AddCommandExecute);
        }

        #endregion

        #region "Properties"

        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                // Compares through the property and raises a change only when the value really
                // differs.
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
        /// Posts the current edited point as a new one with no change check; the add guard in
        /// AddGenericPointToConsider still blocks it while a save runs.
        /// </summary>
        void AddCommandExecute()
        {
            AddGenericPointToConsider();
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

        private void AddNewWindowCommandExecute()
        {

            // ShowDialog blocks until the dialog closes, so the reload below only starts after
            // anything added there has been saved.
            TableMaintenanceWindows.AddGenericPointToConsiderWindow win = new TableMaintenanceWindows.AddGenericPointToConsiderWindow(AgentID);

            win.ShowDialog();

            // Replaces the whole collection with a fresh copy from the server.
            LoadGenericPointsToConsider();
        }

        /// <summary>
        /// Used to indicate that when the save is done, the window should close.
        /// </summary>
        public bool CloseSave()
        {
            // A running save blocks closing; the user is told to wait and the view stays open.
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            //Continue close the window and has no change.
            if (HasChanges() == false)
            {
                return true;
            }

            //There are changes. Ask to save changes.
            MessageBoxResult res = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);


            // No discards the edits and lets the view close; any other answer falls through to the
            // final false.
            if (res == MessageBoxResult.No)
            {
                return true;
            }

            if (res == MessageBoxResult.Yes)
            {
                //Save the point.
                if (GenericPointToConsider.GenericPointToConsiderID <= 0)
                {
                    AddGenericPointToConsider();
                }
                else
                {
                    // Set only for this update; its completion handler clears it.
                    _closeSave = true;
                    UpdateGenericPointToConsider();
                }
            }


            //False forces the view to stay open while the save goes to the database.
            return false;
        }

        /// <summary>
        /// Both objects are null until a point has been loaded, so the result then depends only on
        /// how the helper treats nulls.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigGenericPointToConsider, GenericPointToConsider);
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

        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        private void UpdateCommandExecute()
        {

            // An update is sent only when the edited point differs from the original; otherwise
            // the user is told nothing changed.
            if (UpdateCommandCanExecute() == true)
            {
                UpdateGenericPointToConsider();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }

        }


        private void LoadLookups()
        {
            LoadGenericPointsToConsider();

        }

        private void LoadGenericPointsToConsider()
        {
            WebClient wc;
            wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_GenericPointsToConsiders_DownloadStringCompleted;
            // The query string is built by concatenation; String.Format has no arguments here and
            // returns it unchanged.
            wc.DownloadStringAsync(WebFactory.BuildUri(String.Format("api/lookupmaintenance/returnGenericPointsToConsiderByAgent/?AgentID=" + AgentID )));

        }

        private void wc_GenericPointsToConsiders_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Unsubscribes and, after handling, disposes the client, so each request uses a fresh
            // WebClient.
            wc.DownloadStringCompleted -= wc_GenericPointsToConsiders_DownloadStringCompleted;


            if (e.Error == null)
            {
                // On success the whole collection is replaced; on error the previous list remains.
                GenericPointsToConsider = JsonConvert.DeserializeObject<ObservableCollection<NorvoVio.Models.GenericPointToConsider>>(e.Result);


            }
            else
            {
                //This helper method formats any web error and displays it to the user.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }



        /// <summary>
        /// Loads the selected GenericPointToConsider for editing.
        /// </summary>
        private void LoadGenericPointToConsider()
        {

            // Clearing the selection starts no request and leaves the edited point as it was.
            if (SelectedGenericPointToConsider == null)
            {
                return;
            }

            WebClient wc;
            wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += GenericPointToConsider_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(String.Format("api/lookupmaintenance/returnGenericPointToConsider/?GenericPointToConsiderId=" + SelectedGenericPointToConsider.GenericPointToConsiderID.ToString())));

        }


        private void GenericPointToConsider_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= GenericPointToConsider_wc_DownloadStringCompleted;


            if (e.Error == null)
            {

                // Deserializing twice gives two independent objects: the one bound for editing and
                // the original used by HasChanges.
                GenericPointToConsider returnObject = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);

                OrigGenericPointToConsider = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);
                GenericPointToConsider = returnObject;

            }
            else
            {
                //This helper method formats any web error and displays it to the user.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Tracks the list selection, while GenericPointsToConsiderSelected tracks the loaded edit
        /// object; this one is raised only in the two branches that switch without a prompt.
        /// </summary>
        public bool GenericPointSelected
        {
            get
            {
                return SelectedGenericPointToConsider != null;
            }
        }


        /// <summary>
        /// Used to show the list of GenericPointsToConsider.
        /// </summary>
        public ObservableCollection<GenericPointToConsider> GenericPointsToConsider
        {
            get
            {
                return _GenericPointsToConsider;
            }
            set
            {
                // Uses object.Equals, so assigning the same instance raises nothing.
                if (Equals(value, this.GenericPointsToConsider) == false)
                {
                    _GenericPointsToConsider = value;
                    RaisePropertyChanged(() => GenericPointsToConsider);
                }
            }
        }

        /// <summary>
        /// Used to show the screen of the selected GenericPointToConsider for editing
        /// </summary>
        public GenericPointToConsider GenericPointToConsider
        {
            get
            {
                return _GenericPointToConsider;
            }
            set
            {
                if (Equals(value, this.GenericPointToConsider) == false)
                {
                    _GenericPointToConsider = value;
                    RaisePropertyChanged(() => GenericPointToConsider);
                    // GenericPointsToConsiderSelected is derived from this property, so it is
                    // raised here too.
                    RaisePropertyChanged(() => GenericPointsToConsiderSelected);
                }
            }
        }

        /// <summary>
        /// Holds the original GenericPointToConsider used to detect changes
        /// </summary>
        public GenericPointToConsider OrigGenericPointToConsider
        {
            get
            {
                return _origGenericPointToConsider;
            }
            set
            {
                if (Equals(value, this.OrigGenericPointToConsider) == false)
                {
                    _origGenericPointToConsider = value;
                    RaisePropertyChanged(() => OrigGenericPointToConsider);
                }
            }
        }


        /// <summary>
        /// Used for the IsEnabled of the UserControl for User Editting
        /// </summary>
        public bool GenericPointsToConsiderSelected
        {
            get
            {
                return GenericPointToConsider != null;
            }
        }

        /// <summary>
        /// Used when the user selects from the List, this will pull the GenericPointToConsider and allow editing of it.
        /// </summary>
        public GenericPointToConsider SelectedGenericPointToConsider
        {
            get
            {
                return _selectedGenericPointToConsider;
            }
            set
            {
                if (Equals(value, this.SelectedGenericPointToConsider) == false)
                {


                    // With nothing selected yet, or no unsaved edits below, the selection switches
                    // at once and the chosen point is loaded from the server.
                    if (SelectedGenericPointToConsider == null)
                    {
                        _selectedGenericPointToConsider = value;
                        RaisePropertyChanged(() => SelectedGenericPointToConsider);
                        RaisePropertyChanged(() => GenericPointSelected);
                        LoadGenericPointToConsider();
                        return;
                    }

                    if (HasChanges() == false)
                    {
                        _selectedGenericPointToConsider = value;
                        RaisePropertyChanged(() => SelectedGenericPointToConsider);
                        RaisePropertyChanged(() => GenericPointSelected);
                        LoadGenericPointToConsider();
                        return;
                    }

                    //There are changes or another selection is requested. Ask to save changes.
                    MessageBoxResult res = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);


                    if (res == MessageBoxResult.No)
                    {
                        // No discards the edits: the new pick is stored and loaded, replacing both
                        // the edited and the original objects.
                        _selectedGenericPointToConsider = value;
                        RaisePropertyChanged(() => SelectedGenericPointToConsider);
                        LoadGenericPointToConsider();
                        return;
                    }

                    if (res == MessageBoxResult.Yes)
                    {
                        //Save the point.
                        newGenericPointsToConsiderselection = value;
                        UpdateGenericPointToConsider();
                    }

                    if (res == MessageBoxResult.Cancel)
                    {
                        // Cancel puts the previous selection back so a bound list no longer shows
                        // the rejected pick.
                        ReselectGenericPointsToConsider();
                    }


                }
            }
        }



        #endregion

        #region "Methods"

        /// <summary>
        /// Writes the backing field directly, so the setter's prompt and load are skipped; the
        /// selection is nulled, then after about 125 ms restored and raised again, which makes
        /// bound controls re-read the old item. RunWorkerCompleted runs on the thread that started
        /// the worker when it has a synchronization context.
        /// </summary>
        private void ReselectGenericPointsToConsider()
        {

            GenericPointToConsider currGenericPointsToConsider = this.SelectedGenericPointToConsider;

            _selectedGenericPointToConsider = null;
            RaisePropertyChanged(() => SelectedGenericPointToConsider);

            BackgroundWorker wkr = new BackgroundWorker();
            wkr.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };
            wkr.RunWorkerCompleted += (s, e) =>
            {
                _selectedGenericPointToConsider = currGenericPointsToConsider;
                RaisePropertyChanged(() => SelectedGenericPointToConsider);
            };
            wkr.RunWorkerAsync();




        }

        private void UpdateGenericPointToConsider()
        {

            // Only one upload may run; a second request is refused with a message instead of being
            // queued.
            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;

            WebClient wc;

            wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += GenericPointsToConsider_wc_uploadStringCompleted;
            // Posts the serialized current edited point; the answer is handled in
            // GenericPointsToConsider_wc_uploadStringCompleted.
            wc.UploadStringAsync(WebFactory.BuildUri(String.Format("api/lookupmaintenance/updateGenericPointToConsider/")), JsonConvert.SerializeObject(GenericPointToConsider));

        }

        private void GenericPointsToConsider_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so that the selection changes made below are not blocked by a save
            // still marked as running.
            this.IsSaving = false;

            WebClient client = (WebClient)sender;
            client.UploadStringCompleted -= GenericPointsToConsider_wc_uploadStringCompleted;


            if (e.Error == null)
            {

                GenericPointToConsider returnObject = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);

                // The server's answer replaces the edited object even when it reports errors, so
                // those errors reach the view.
                GenericPointToConsider = returnObject;

                // A null result skips everything below; the shared flags are still cleared at the
                // end.
                if (returnObject != null)
                {
                    if (returnObject.HasErrors == false)
                    {
                        // The original is reset only on success, so HasChanges sees no difference
                        // after a good save.
                        OrigGenericPointToConsider = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);

                        MessageBox.Show("Generic Point To Consider Updated");


                        // Swaps the list entry at the same position for a fresh copy of the saved
                        // point. The entry is found by its ID; if it is missing, the copy is added
                        // at the end.
                        int indx = GenericPointsToConsider.IndexOf(GenericPointsToConsider.FirstOrDefault(p => p.GenericPointToConsiderID == returnObject.GenericPointToConsiderID));
                        // For example, with three items and the saved ID at position 1, that entry
                        // is removed and the copy is inserted at 1; if the ID is absent, indx
                        // becomes 3 and the copy is appended.
                        if (indx < 0)
                        {
                            indx = GenericPointsToConsider.Count;
                        }
                        else
                        {
                            GenericPointsToConsider.RemoveAt(indx);
                        }

                        // A third deserialization, so the list entry, the edited object and the
                        // original are all separate instances.
                        GenericPointToConsider newGenericPointsToConsider = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);

                        GenericPointsToConsider.Insert(indx, newGenericPointsToConsider);
                        // Applies the pick made in the save prompt, if any; otherwise the saved
                        // point is reselected. Only one load is started.
                        if (newGenericPointsToConsiderselection != null)
                        {
                            // Goes through the setter, which loads the picked point from the
                            // server.
                            SelectedGenericPointToConsider = newGenericPointsToConsiderselection;
                            newGenericPointsToConsiderselection = null;
                        }
                        else
                        {
                            // The setter ignores a value equal to the current one, so it is
                            // cleared first; with nothing selected the load returns early, and the
                            // second assignment then loads the saved point.
                            SelectedGenericPointToConsider = null;
                            SelectedGenericPointToConsider = newGenericPointsToConsider;
                        }

                        if (_closeSave)
                        {
                            // Only true when CloseSave started this update.
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        //Re-Select the previous question as the system will not allow the next selection.
                        ReselectGenericPointsToConsider();
                        _closeSave = false;
                    }


                }
            }
            else
            {
                //This helper method formats any web error and displays it to the user.
                WebErrorHelper.ProcessWebError(e.Error);

                //Re-Select the previous question as the system will not allow the next selection.
                ReselectGenericPointsToConsider();
            }
            // Cleared on every path so a later update neither closes the view nor applies a stale
            // pick.
            _closeSave = false;
            newGenericPointsToConsiderselection = null;
            client.Dispose();
        }


        /// <summary>
        /// Raised after a successful update that was started from CloseSave.
        /// </summary>
        public event EventHandler CloseView;




        private void AddGenericPointToConsider()
        {

            // Uses the same IsSaving guard as updates, so an add and an update never run together.
            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;

            WebClient wc;

            wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addGenericPointsToConsider_wc_uploadStringCompleted;
            // Posts the serialized current point to the add endpoint; the list itself is not
            // touched by the add.
            wc.UploadStringAsync(WebFactory.BuildUri(String.Format("api/lookupmaintenance/addGenericPointToConsider/")), JsonConvert.SerializeObject(GenericPointToConsider));

        }

        /// <summary>
        /// On success the edited point and the original are replaced by two separate copies of the
        /// server's answer, so HasChanges then sees none; unlike an update, no message is shown,
        /// HasErrors is not checked and the list is left unchanged.
        /// </summary>
        private void addGenericPointsToConsider_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient client = (WebClient)sender;
            client.UploadStringCompleted -= addGenericPointsToConsider_wc_uploadStringCompleted;

            if (e.Error == null)
            {

                GenericPointToConsider returnObject = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);

                GenericPointToConsider = returnObject;
                OrigGenericPointToConsider = JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);
            }
            else
            {
                //This helper method formats any web error and displays it to the user.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // Cleared after the result is handled, whatever the outcome.
            this.IsSaving = false;
            client.Dispose();
        }

        protected override void DoDispose(bool disposing)
        {
            // Only managed disposal releases the three commands created in SetupCommands.
            if (disposing)
            {

                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();

            }
        }

        #endregion



    }
}
