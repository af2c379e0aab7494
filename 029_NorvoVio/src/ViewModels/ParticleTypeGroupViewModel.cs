/*
 * Edits one particle type group record against a web API and saves it back. The constructor
 * fetches the list of groups for lookups. The caller then fills the record with
 * LoadParticleTypeGroup or NewParticleTypeGroup, which set both the edited record and a separate
 * baseline that HasChanges compares against. UpdateCommand and CloseSave both save through
 * UpdateParticleTypeGroup, and IsSaving lets only one upload run at a time. The upload completion
 * raises CloseView only when CloseSave set _closeSave and the server returned the record without
 * errors, and it clears both flags on every outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using Newtonsoft.Json;
namespace NorvoVio.ViewModels
{
    public class ParticleTypeGroupViewModel : ViewModelBase
    {
        public ParticleTypeGroupViewModel()
        {
            // The group list loads asynchronously, so ParticleTypeGroupGroups stays null until its
            // download completes.
            SetupCommands();
            LoadParticleTypeGroupGroups();
        }

        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
        }

        #region  Properties/Commands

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
            // The command is created with only an execute delegate, so the change check happens
            // here. With no difference from the baseline, a message is shown instead of posting.
            if (UpdateCommandCanExecute())
            {
                UpdateParticleTypeGroup();
            }
            else
            {
                MessageBox.Show("No changes detected");
            }
        }

        private RelayCommand _CloseCommand;

        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;

                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        private void CloseCommandExecute()
        {
            // CloseSave returns true only when the view may close at once, which means no changes
            // or the user declined to save. When it starts a save it returns false, and the upload
            // completion raises CloseView later.
            if (CloseCommandCanExecute() && CloseSave())
            {
                if (CloseView != null)
                {
                    CloseView(this, EventArgs.Empty);
                }

            }
        }

        public event EventHandler CloseView;

        #endregion Commands

        #region Methods

        public bool HasChanges()
        {
            // The baseline is a separate instance from the edited record, and every load, new and
            // successful save path sets it.
            return ChangeTrackingHelper.HasChanges(OrigParticleTypeGroup, ParticleTypeGroup);
        }

        public void NewParticleTypeGroup()
        {
            // Two separate empty instances become the edited record and its baseline.
            ParticleTypeGroup = new ParticleTypeGroup();
            OrigParticleTypeGroup = new ParticleTypeGroup();
        }

        public void LoadParticleTypeGroup(int id)
        {
            // The handler is attached before the request starts and detached in the completion.
            // Each client serves one request and is disposed there.
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroup_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri(string.Format("api/lookupmaintenance/ParticleTypeGroup/{0}",
                                                 id)));
        }

        private void LoadParticleTypeGroup_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroup_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The reply is deserialized twice, so the edited record and the baseline are
                // distinct objects holding the same values.
                ParticleTypeGroup = JsonConvert.DeserializeObject<ParticleTypeGroup>(e.Result);
                OrigParticleTypeGroup = JsonConvert.DeserializeObject<ParticleTypeGroup>(e.Result);
            }
            else
            {
                // On a failed load both records keep their previous values.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// CloseSave sets this to ask the upload completion to close the view after a successful
        /// save. It is cleared at the end of every completion and when the save prompt is
        /// cancelled.
        /// </summary>
        private bool _closeSave;

        private void UpdateParticleTypeGroup()
        {
            // A second save is refused while one is in flight, so only one upload and one
            // completion are ever pending.
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress");
                return;
            }
            // Only CloseSave sets the close flag, so a successful save from UpdateCommand keeps
            // the view open.
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += UpdateParticleTypeGroup_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/UpdateParticleTypeGroup/"),
                                                            JsonConvert.SerializeObject(this.ParticleTypeGroup));
        }

        private void UpdateParticleTypeGroup_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= UpdateParticleTypeGroup_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                // The server's reply replaces the edited record even when it carries errors, so
                // the view shows what the server returned. A null reply leaves the record null and
                // shows no message.
                var r = JsonConvert.DeserializeObject<ParticleTypeGroup>(e.Result);
                ParticleTypeGroup = r;
                if (ParticleTypeGroup != null)
                {
                    if (ParticleTypeGroup.HasErrors == false)
                    {
                        // The baseline is reset only on success. On data errors it keeps the old
                        // values, so HasChanges still reports the unsaved edits.
                        OrigParticleTypeGroup = JsonConvert.DeserializeObject<ParticleTypeGroup>(e.Result);
                        MessageBox.Show("Particle Type Group Added/Updated");

                        if (_closeSave && CloseView != null)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {

                        MessageBox.Show("Particle Type Group has data errors");
                        _closeSave = false;
                    }
                }


            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // These steps run on both success and failure. A close request never outlives one
            // save, and IsSaving is released so another save can start.
            wc.Dispose();
            _closeSave = false;
            IsSaving = false;
        }

        public bool CloseSave()
        {
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            // The flag is set before the change check, but it only matters if the Yes branch below
            // starts a save.
            _closeSave = true;
            if (HasChanges() == false)
            {
                return true;
            }

            // Yes starts the save and returns false, so the view closes later from the upload
            // completion. No returns true, and the view closes now without saving. Any other
            // result, such as a cancel, clears the flag and keeps the view open.
            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
            {
                return true;
            }

            if (result == MessageBoxResult.Yes)
            {
                UpdateParticleTypeGroup();
                return false;
            }

            _closeSave = false;
            return false;
        }

        #endregion end of Methods

        #region Properties

        private ParticleTypeGroup _particleTypeGroup;

        public ParticleTypeGroup ParticleTypeGroup
        {
            get { return _particleTypeGroup; }
            set
            {
                // Equals skips the notification when the same value is set again. The other
                // property setters below use the same guard.
                if (!Equals(value, ParticleTypeGroup))
                {
                    _particleTypeGroup = value;
                    RaisePropertyChanged(() => ParticleTypeGroup);
                }
            }
        }

        private ParticleTypeGroup _origParticleTypeGroup;

        public ParticleTypeGroup OrigParticleTypeGroup
        {
            get { return _origParticleTypeGroup; }
            set
            {
                if (!Equals(value, OrigParticleTypeGroup))
                {
                    _origParticleTypeGroup = value;
                    RaisePropertyChanged(() => OrigParticleTypeGroup);
                }
            }
        }
        private bool _isSaving;

        public bool IsSaving
        {
            get { return _isSaving; }
            set
            {
                if (!Equals(value, IsSaving))
                {
                    _isSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }

        }

        #endregion end of Properties

        #region Lookups

        private List<ParticleTypeGroupGroup> _ParticleTypeGroupGroups;

        /// <summary>
        /// This is requested once, from the constructor. The result is only exposed through the
        /// ParticleTypeGroupGroups property.
        /// </summary>
        private void LoadParticleTypeGroupGroups()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroupGroups_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ParticleTypeGroupGroups"));
        }

        private void LoadParticleTypeGroupGroups_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroupGroups_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ParticleTypeGroupGroups = JsonConvert.DeserializeObject<List<ParticleTypeGroupGroup>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        public List<ParticleTypeGroupGroup> ParticleTypeGroupGroups
        {
            get { return _ParticleTypeGroupGroups; }
            set
            {
                if (!Equals(value, ParticleTypeGroupGroups))
                {
                    _ParticleTypeGroupGroups = value;
                    RaisePropertyChanged(() => ParticleTypeGroupGroups);
                }
            }
        }
        #endregion

        protected override void DoDispose(bool disposing)
        {
            // Only the managed path disposes the commands. The null checks skip a command that was
            // set to null through its public setter.
            if (disposing == true)
            {
                if (UpdateCommand != null)
                {
                    this.UpdateCommand.Dispose();
                }


                if (CloseCommand != null)
                {
                    this.CloseCommand.Dispose();

                }

            }
        }
    }
}
