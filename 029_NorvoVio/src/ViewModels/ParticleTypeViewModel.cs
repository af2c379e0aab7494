/*
 * Maintains a list of particle types from a web API and edits the one the user selects. Setting
 * SelectedParticleType fetches that record into ParticleType and into a separate baseline,
 * OrigParticleType, which HasChanges compares against. With unsaved edits, a selection change
 * prompts the user: No switches at once, Yes saves first and defers the switch through
 * newParticleTypeselection, and Cancel restores the old selection through ReselectParticleType.
 * New records are saved by AddParticleType and existing ones by UpdateParticleType, both guarded
 * by IsSaving. A successful update replaces the list entry and reselects it, then closes the view
 * when CloseSave asked for that.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using Newtonsoft.Json;
using NorvoVio.TableMaintenanceWindows;
namespace NorvoVio.ViewModels
{
    public class ParticleTypeViewModel : ViewModelBase
    {
        public ParticleTypeViewModel()
        {
            SetupCommands();

            // Only the list is loaded here. ParticleType stays null, and ParticleTypeSelected
            // stays false, until a selection is made and its record arrives.
            LoadLookups();
        }
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            AddPhotoCommand = new RelayCommand(AddPhotoCommandExecute);
        }



        #region properties
        private bool _IsSaving;
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                // A change is raised only when the flag actually flips.
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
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

        private bool AddCommandCanExecute()
        {
            // A null or empty name refuses the add, but a whitespace-only name passes.
            return !string.IsNullOrEmpty(this.FullName);
        }

        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                // The add sends a new particle type of the name entered.
                ParticleType = new ParticleType { FullName = FullName };
                // AddParticleType posts ParticleType. Its completion replaces ParticleType and the
                // baseline with the reply but does not touch the list or the selection.
                AddParticleType();
            }
            else
            {
                MessageBox.Show("Please enter a ParticleType name");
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

        private void AddNewWindowCommandExecute()
        {
            // ShowDialog blocks until the window closes, so the list reloads only afterwards and
            // picks up whatever that window saved.
            AddParticleTypeWindow window = new AddParticleTypeWindow();
            window.ShowDialog();
            LoadParticleTypes();
        }

        private RelayCommand _AddPhotoCommand;

        public RelayCommand AddPhotoCommand
        {
            get { return _AddPhotoCommand; }
            set
            {
                _AddPhotoCommand = value;

                RaisePropertyChanged(() => AddPhotoCommand);
            }
        }

        private bool AddPhotoCommandCanExecute()
        {
            // A photo can be added only for a selected entry, because that entry's ID is passed to
            // the photo window.
            return SelectedParticleType != null;
        }

        private void AddPhotoCommandExecute()
        {
            if (AddPhotoCommandCanExecute() == true)
            {
                AddParticleTypePhotoWindow w = new AddParticleTypePhotoWindow(SelectedParticleType.ParticleTypeID);
                w.ShowDialog();
            }

        }
        /// <summary>
        /// This asks the update completion to raise CloseView after a successful save. Only the
        /// update branch of CloseSave sets it, and the update completion clears it on every path.
        /// </summary>
        private bool _closeSave;

        public bool CloseSave()
        {
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            _closeSave = false;
            if (HasChanges() == false)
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
                // A record with an ID of zero or below has not been saved yet, so it is added. The
                // add completion never raises CloseView, so the view stays open after an add. An
                // existing record is updated, and the view closes once that update succeeds.
                if (ParticleType.ParticleTypeID <= 0)
                {
                    AddParticleType();
                }
                else
                {
                    _closeSave = true;
                    UpdateParticleType();
                }
            }

            // Every path that starts a save, or that the user cancels, returns false, so the
            // caller keeps the view open for now.
            return false;
        }

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigParticleType, ParticleType);
        }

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

        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        private void UpdateCommandExecute()
        {
            // The command is created with only an execute delegate, so the change check is done
            // here.
            if (UpdateCommandCanExecute())
            {
                UpdateParticleType();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }
        #endregion
        #region lookups
        private void LoadLookups()
        {

            LoadParticleTypes();
        }
        /// <summary>
        /// The update completion edits this collection in place, while a list load replaces the
        /// whole instance.
        /// </summary>
        private ParticleTypeCollection _ParticleTypes;

        public ParticleTypeCollection ParticleTypes
        {
            get { return _ParticleTypes; }
            set
            {
                if (!Equals(value, ParticleTypes))
                {
                    _ParticleTypes = value;
                    RaisePropertyChanged(() => ParticleTypes);
                }
            }
        }
        private ParticleType _ParticleType;

        public ParticleType ParticleType
        {
            get { return _ParticleType; }
            set
            {
                if (!Equals(value, ParticleType))
                {
                    _ParticleType = value;
                    RaisePropertyChanged(() => ParticleType);
                    // ParticleTypeSelected is derived from ParticleType, so its change is raised
                    // together with it.
                    RaisePropertyChanged(() => ParticleTypeSelected);
                }
            }
        }

        private ParticleType _origParticleType;

        public ParticleType OrigParticleType
        {
            get { return _origParticleType; }
            set
            {
                if (!Equals(value, OrigParticleType))
                {
                    _origParticleType = value;
                    RaisePropertyChanged(() => OrigParticleType);
                }
            }
        }

        /// <summary>
        /// This becomes true once a record is loaded into ParticleType, not when
        /// SelectedParticleType is set. It stays false until that load completes.
        /// </summary>
        public bool ParticleTypeSelected
        {
            get
            {
                return ParticleType != null;
            }
        }

        /// <summary>
        /// Load the lookups for use in combo boxes
        /// </summary>
        private void LoadParticleTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_ParticleTypes_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri("api/lookupmaintenance/returnParticleTypes/"));
        }

        private void wc_ParticleTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_ParticleTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                // A new collection instance replaces the list. On failure the old list stays.
                ParticleTypes = JsonConvert.DeserializeObject<ParticleTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        private void LoadParticleType()
        {
            // With no selection nothing is requested, so the selection can be set to null without
            // a load.
            if (SelectedParticleType == null)
                return;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += ParticleTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri("api/lookupmaintenance/returnParticleType/?particalTypeId=" + SelectedParticleType.ParticleTypeID.ToString()));
        }

        private void ParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ParticleTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Two deserializations make the baseline and the edited record separate objects.
                // The baseline is assigned first, so when ParticleType changes and notifies,
                // HasChanges already compares against the new record's baseline.
                ParticleType tempParticle = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                OrigParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                ParticleType = tempParticle;
            }
            else
            {
                // On failure the previous ParticleType stays in place, even though the selection
                // field has already moved.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion
        #region selected particle type


        private ParticleType _selectedParticleType;

        public ParticleType SelectedParticleType
        {
            get { return _selectedParticleType; }
            set
            {
                if (!Equals(value, SelectedParticleType))
                {
                    // The switch goes through directly when nothing was selected or nothing
                    // changed. Example: with edits pending on entry A and entry B picked, No loads
                    // B and drops A's edits. Yes keeps the field on A, stores B in
                    // newParticleTypeselection and saves A. Cancel keeps the field on A and calls
                    // ReselectParticleType so the view shows A again.
                    if (SelectedParticleType == null || !HasChanges())
                    {
                        _selectedParticleType = value;
                        RaisePropertyChanged(() => SelectedParticleType);

                        LoadParticleType();
                    }
                    else
                    {
                        var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            _selectedParticleType = value;
                            RaisePropertyChanged(() => SelectedParticleType);

                            LoadParticleType();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            newParticleTypeselection = value;
                            UpdateParticleType();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectParticleType();

                        }
                    }


                }
            }
        }
        private void ReselectParticleType()
        {
            // The field still holds the old entry here, because the setter did not assign on
            // Cancel.
            ParticleType currParticleType = SelectedParticleType;
            _selectedParticleType = null;
            RaisePropertyChanged(() => SelectedParticleType);


            // The field is cleared and notified, then restored and notified again after a short
            // background delay. RunWorkerCompleted runs on the starting thread's synchronization
            // context, so the restore happens there. The field is written directly, so no load or
            // prompt runs.
            var bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                System.Threading.Thread.Sleep(125);
            };
            bw.RunWorkerCompleted += (s, e) =>
            {
                _selectedParticleType = currParticleType;
                RaisePropertyChanged(() => SelectedParticleType);


            };

            bw.RunWorkerAsync();
        }
        private string _FullName;

        public string FullName
        {
            get { return _FullName; }
            set
            {
                // FullName is the name typed for a new entry and is separate from the selected
                // record.
                if (!Equals(value, FullName))
                {
                    _FullName = value;
                    RaisePropertyChanged(() => FullName);
                }
            }
        }
        #endregion
        #region Mothods


        /// <summary>
        /// The update completion raises this after a successful save when CloseSave requested a
        /// close.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// Update selected particle type in database
        /// </summary>
        private void UpdateParticleType()
        {
            // IsSaving also blocks AddParticleType, so an add and an update never run together.
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += ParticleType_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateParticleType/"),
                                                            JsonConvert.SerializeObject(this.ParticleType));
        }

        private void ParticleType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // The flag is cleared before anything else, so every path below leaves it off,
            // including the error path.
            IsSaving = false;

            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= ParticleType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var r = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                // As in the add, the reply replaces the edited record even if it carries errors. A
                // null reply leaves ParticleType null and skips the list and selection handling.
                ParticleType = r;
                if (r != null)
                {
                    if (r.HasErrors == false)
                    {
                        OrigParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                        MessageBox.Show("ParticleType Updated");
                        // The list entry is replaced at the same position with a fresh copy from
                        // the reply, which keeps the list order.
                        // The entry is found by ID: after a list reload the selection is no
                        // longer an item of the list. A record added here is not in the list yet,
                        // so its copy goes at the end.
                        int countId = ParticleTypes.IndexOf(ParticleTypes.FirstOrDefault(v => v.ParticleTypeID == r.ParticleTypeID));
                        if (countId >= 0)
                            ParticleTypes.RemoveAt(countId);
                        else
                            countId = ParticleTypes.Count;
                        // A third deserialization gives the list its own instance, separate from
                        // ParticleType and the baseline.
                        ParticleType temptype = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                        ParticleTypes.Insert(countId, temptype);
                        // A selection requested through the save prompt is applied only now that
                        // the save has succeeded, in place of the reselect of the saved entry, so
                        // only one load runs.
                        if (newParticleTypeselection != null)
                        {
                            SelectedParticleType = newParticleTypeselection;
                            newParticleTypeselection = null;
                        }
                        else
                        {
                            // Clearing first makes the next assignment differ from the current
                            // selection, so the setter runs its load. Because the selection is
                            // null at that point, the setter takes the branch without a prompt.
                            SelectedParticleType = null;
                            SelectedParticleType = temptype;
                        }
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {

                        // On data errors the baseline keeps its old values and the list is
                        // untouched. The previous selection is raised again so the view shows it,
                        // and no close follows.
                        ReselectParticleType();
                        _closeSave = false;
                    }
                }


            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // A failed request also raises the current selection again so the view shows it.
                ReselectParticleType();
            }
            _closeSave = false;
            wc.Dispose();
        }

        /// <summary>
        /// This holds the entry chosen through the save prompt until the update succeeds. The
        /// update completion then applies it and clears it.
        /// </summary>
        private ParticleType newParticleTypeselection;

        /// <summary>
        /// Add a new particle type
        /// </summary>
        private void AddParticleType()
        {
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addParticleType_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addParticleType/"),
                                                            JsonConvert.SerializeObject(this.ParticleType));
        }

        private void addParticleType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= addParticleType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                // The reply becomes the edited record and, through a second deserialization, the
                // new baseline. The list is not updated here, and IsSaving is cleared after both
                // outcomes.
                var r = JsonConvert.DeserializeObject<ParticleType>(e.Result);
                ParticleType = r;
                OrigParticleType = JsonConvert.DeserializeObject<ParticleType>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            IsSaving = false;
            wc.Dispose();
        }
        #endregion
        protected override void DoDispose(bool disposing)
        {
            // Only the managed dispose path runs this, and it relies on the commands created in
            // SetupCommands.
            if (disposing == true)
            {
                this.UpdateCommand.Dispose();
                this.AddCommand.Dispose();
                this.AddNewWindowCommand.Dispose();
            }
        }

    }
}
