/*
 * Edits one mob record at a time through a lookup-maintenance web API. The list of mobs downloads
 * on construction. Choosing SelectedMob downloads that mob into two separate objects: Mob, the
 * editable copy, and OrigMob, the baseline that HasChanges compares it with. A save uploads Mob as
 * JSON, and its completion handler puts the returned record into Mobs, resets OrigMob and restores
 * or moves the selection. IsSaving, newMobselection and _closeSave pass state from the save
 * prompts (switching mobs, closing the view) to that handler, so one upload runs at a time and a
 * deferred selection or close happens after it succeeds.
 */
using FecpakG2DataSync;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class MobViewModel : ViewModelBase
    {
        #region Ctor

        public MobViewModel()
        {
            // LoadLookups only starts an asynchronous download, so the constructor returns before
            // Mobs is filled.
            SetupCommands();

            LoadLookups();
        }

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
        }

        #endregion
        #region public properties

        /// <summary>
        /// True from the start of an upload until its completion handler runs; UpdateMob and
        /// CloseSave both refuse to go on while it is set.
        /// </summary>
        private bool _IsSaving;
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                // Notifies only on a real change, so repeated assignments of the same value raise
                // no binding updates.
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        #endregion
        #region AddNewWindowCommand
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
        private void AddNewWindowCommandExecute()
        {
            // ShowDialog blocks until the add window closes; the list is then reloaded so a mob
            // added there appears. LoadMobs also clears Mob and OrigMob, which empties the edit
            // panel.
            var addMobWindow = new NorvoVio.TableMaintenanceWindows.AddMobWindow();

            addMobWindow.ShowDialog();

            LoadMobs();
        }
        #endregion
        #region CloseSaveCommand
        /// <summary>
        /// Read by Mob_wc_uploadStringCompleted to decide whether a successful save should raise
        /// CloseView.
        /// </summary>
        private bool _closeSave;

        /// <summary>
        /// Returns true when the view may close at once: no unsaved differences, or the user chose
        /// No. It returns false while a save runs, when the prompt is cancelled, and also after
        /// Yes, because the close is then deferred to the upload completion.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");

                return false;
            }

            if (!HasChanges())
            {
                return true;
            }

            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
            {
                return true;
            }

            if (result == MessageBoxResult.Yes)
            {
                // Set only for this save so the upload completion knows it came from closing.
                // The completion handler clears it on every path.
                _closeSave = true;
                UpdateMob();
            }

            return false;
        }
        #endregion
        #region HasChanges
        /// <summary>
        /// The two objects come from separate deserializations of the same server reply, so any
        /// edit to Mob shows up as a difference here.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigMob, Mob);
        }
        #endregion
        #region UpdateCommand
        private RelayCommand _UpdateCommand;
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
            return (HasChanges());
        }

        /// <summary>
        /// The command was created without a can-execute predicate, so the change check is made
        /// here and the user is told when there is nothing to save.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateMob();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }
        #endregion

        #region Lookups


        #region load lookups

        private void LoadLookups()
        {
            LoadMobs();
        }
        #endregion

        #region Loading calls

        #region Mobs

        private void LoadMobs()
        {
            // Clearing both copies first empties the edit panel (MobSelected turns false) while
            // the list reloads.
            OrigMob = null;
            Mob = null;

            var wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_Mobs_DownloadStringCompleted);

            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Mobs/"));
        }

        private void wc_Mobs_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // Detaching before Dispose leaves the client holding no reference to this view model.
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_Mobs_DownloadStringCompleted);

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
        #endregion

        #region Mob

        // LoadMob comes under Change event of SelectedMob.

        private void LoadMob()
        {
            // Called from the SelectedMob setter after the field has been set; a null selection
            // loads nothing and leaves Mob as it was.
            if (SelectedMob == null)
            {
                return;
            }

            var wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(mobs_wc_DownloadStringCompleted);

            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Mob/?MobID=" + SelectedMob.MobID));
        }

        private void mobs_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(mobs_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                // Deserializing the same reply twice gives two independent objects, so edits to
                // Mob never reach OrigMob.
                Mob mob = JsonConvert.DeserializeObject<Mob>(e.Result);
                OrigMob = JsonConvert.DeserializeObject<Mob>(e.Result);
                Mob = mob;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion



        #region Mobs

        private MobCollection _mobs;
        public MobCollection Mobs
        {
            get { return _mobs; }
            set
            {
                if (!object.Equals(value, Mobs))
                {
                    _mobs = value;
                    RaisePropertyChanged(() => Mobs);
                }
            }
        }

        #endregion



        #region Mob

        // Need this bool to show when a mob is selected or when it is null
        public bool MobSelected
        {
            get
            {
                // Has no backing field; the Mob setter raises its change notification.
                return  (Mob != null);
            }
        }


        private Mob _mob;
        public Mob Mob
        {
            get { return _mob; }
            set
            {
                if (!object.Equals(value, Mob))
                {
                    _mob = value;
                    RaisePropertyChanged(() => Mob);
                    // MobSelected is computed from Mob, so its change must be announced here too.
                    RaisePropertyChanged(() => MobSelected);
                }
            }
        }

        #endregion

        #region Orig Mob

        private Mob _origMob;
        public Mob OrigMob
        {
            get { return _origMob; }
            set
            {
                if (!object.Equals(value, OrigMob))
                {
                    _origMob = value;
                    RaisePropertyChanged(() => OrigMob);
                }
            }
        }

        #endregion

        #region Selected Mob

        private Mob _selectedMob;

        public Mob SelectedMob
        {
            get { return _selectedMob; }
            set
            {
                if (!object.Equals(value, SelectedMob))
                {
                    // A switch goes through without a prompt when nothing was selected before or
                    // the current edit matches its baseline; otherwise the user chooses to save,
                    // discard or cancel.
                    if (SelectedMob == null || !HasChanges())
                    {
                        _selectedMob = value;
                        RaisePropertyChanged(() => SelectedMob);

                        LoadMob();
                    }
                    else
                    {
                        var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (result == MessageBoxResult.No)
                        {
                            _selectedMob = value;
                            RaisePropertyChanged(() => SelectedMob);

                            LoadMob();
                        }
                        if (result == MessageBoxResult.Yes)
                        {
                            // Need to update here and reselect the mob once the details have been updated
                            newMobselection = value;
                            UpdateMob();
                        }
                        // Cancel leaves _selectedMob as it was; ReselectMob then sends
                        // notifications so bindings re-read the old selection.
                        if (result == MessageBoxResult.Cancel)
                        {
                            ReselectMob();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A selection picked while unsaved changes existed and the user chose Yes; the successful
        /// save applies it and then clears it.
        /// </summary>
        private Mob newMobselection;

        // updating and deleting cause collection to change thus let's reselect the relevant mob
        private void ReselectMob()
        {
            // Announces null, then announces the previous selection again about 125 ms later. Both
            // steps write the field directly, bypassing the setter, so no prompt or LoadMob runs.
            // The worker only sleeps; its RunWorkerCompleted event runs back on the thread that
            // started it when that thread has a synchronization context.
            Mob lastsample = SelectedMob;

            _selectedMob = null;
            RaisePropertyChanged(() => SelectedMob);

            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += (s, e) =>
            {
                System.Threading.Thread.Sleep(125);
                return;
            };

            bgw.RunWorkerCompleted += (s, e) =>
            {
                _selectedMob = lastsample;
                RaisePropertyChanged(() => SelectedMob);
            };

            bgw.RunWorkerAsync();
        }

        #endregion
        #endregion
        #region Update calls

        private void UpdateMob()
        {
            // Covers every caller (the command, CloseSave and the SelectedMob prompt), so only one
            // upload is in flight.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            var wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += Mob_wc_uploadStringCompleted;

            // Mob is serialized when the call is made, so edits after this point are not part of
            // this upload.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateMob/"), JsonConvert.SerializeObject(Mob));
        }

        private void Mob_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so the flag resets on every path, including web errors.
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= Mob_wc_uploadStringCompleted;

            if (e.Error == null)
            {

                Mob result = JsonConvert.DeserializeObject<Mob>(e.Result);
                // Mob becomes the server's reply on every successful call, including replies that
                // report HasErrors.
                Mob = result;

                if (result != null)
                {
                    if (result.HasErrors == false)
                    {
                        // Let's update the Orig item
                        OrigMob =
                            JsonConvert.DeserializeObject<Mob>(e.Result);

                        MessageBox.Show("Mob Updated");

                        // The saved record goes back into Mobs at the old position of SelectedMob,
                        // as a third deserialized object. The local named Mob shadows the
                        // property, so SelectedMob = Mob below selects this list item, not the
                        // edited copy.
                        int index = Mobs.IndexOf(SelectedMob);

                        Mobs.RemoveAt(index);

                        var Mob = JsonConvert.DeserializeObject<Mob>(e.Result);

                        Mobs.Insert(index, Mob);

                        // Mob and OrigMob now match, so either selection below raises no prompt.
                        // A selection deferred by the Yes prompt takes the place of the reselect
                        // of the saved mob, so only one load runs.
                        if (newMobselection != null)
                        {
                            SelectedMob = newMobselection;
                            newMobselection = null;
                        }
                        else
                        {
                            SelectedMob = Mob;
                        }

                        // Reached only after a successful save that CloseSave started.
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // On a server-reported error, the selection is re-announced without
                        // reloading, so the reply and its errors stay in Mob, and any pending
                        // close is dropped.
                        ReselectMob();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // After a transport error the edits stay in Mob, and the selection is re-announced
                // for the bindings.
                ReselectMob();
            }

            _closeSave = false;
            wc.Dispose();
        }

        #endregion
        #endregion

        #region Events

        /// <summary>
        /// Raised only after a save started from CloseSave succeeds.
        /// </summary>
        public event EventHandler CloseView;

        #endregion
        #region dispose

        /// <summary>
        /// Releases the two commands created in SetupCommands.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }

        #endregion
    }
}
