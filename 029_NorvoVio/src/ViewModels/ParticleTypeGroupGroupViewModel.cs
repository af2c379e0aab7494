/*
 * Edits one ParticleTypeGroupGroup record against a web API and keeps two copies of it: the bound
 * ParticleTypeGroupGroup that the view changes, and OrigParticleTypeGroupGroup, the baseline that
 * HasChanges compares against. A caller fills both copies first through NewParticleTypeGroupGroup
 * or LoadParticleTypeGroupGroup. UpdateCommand serializes the edited copy and uploads it, and the
 * completion handler replaces the copies with the server's reply. Closing goes through CloseSave,
 * which may prompt to save; its _closeSave flag lets the upload completion raise CloseView once
 * that save succeeds. IsSaving blocks a second upload or a close while an upload is in flight.
 */
using System;
using RalreTra.ViewModels;
using NorvoVio.Models;
using RalreTra;
using RalreTra.Shared;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using ObvoTia.Helpers;
using System.Windows;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// View model for a single ParticleTypeGroupGroup edit window. It raises CloseView instead of
    /// closing anything itself, so the owning view must subscribe to that event.
    /// </summary>
    public class ParticleTypeGroupGroupViewModel : ViewModelBase
    {
        public ParticleTypeGroupGroupViewModel() : base()
        {
            SetupCommands();
        }

        private RelayCommand _UpdateCommand;
        private RelayCommand _CloseCommand;

        /// <summary>
        /// Set by CloseSave, so a successful save started there closes the view. Cleared once the
        /// upload finishes, on every path.
        /// </summary>
        private bool _closeSave;

        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
        }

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
        /// This guard is checked inside UpdateCommandExecute rather than passed to the
        /// RelayCommand, so UpdateCommandExecute itself reports "No changes detected" when nothing
        /// differs from the baseline.
        /// </summary>
        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
                UpdateParticleTypeGroupGroup();
            else
                MessageBox.Show("No changes detected");
        }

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

        /// <summary>
        /// The conditions short-circuit in order. CloseView fires only when CloseSave returns true,
        /// which means there was nothing to save or the user answered No. After Yes, CloseSave
        /// returns false and closing is left to the upload completion.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseCommandCanExecute()
                && CloseSave()
                && CloseView != null)
                CloseView(this, EventArgs.Empty);
        }

        public event EventHandler CloseView;

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigParticleTypeGroupGroup, ParticleTypeGroupGroup);
        }

        /// <summary>
        /// These are two separate instances, so edits to the bound copy never alter the baseline
        /// that HasChanges reads.
        /// </summary>
        public void NewParticleTypeGroupGroup()
        {
            ParticleTypeGroupGroup = new ParticleTypeGroupGroup();
            OrigParticleTypeGroupGroup = new ParticleTypeGroupGroup();
        }

        public void LoadParticleTypeGroupGroup(int id)
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroupGroup_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri($"api/lookupmaintenance/ParticleTypeGroupGroup/{id}"));
        }

        /// <summary>
        /// The reply is deserialized twice to get two distinct objects with equal contents, so the
        /// baseline stays apart from the copy the user edits. On a web error both copies are left
        /// as they were. The handler unsubscribes from and disposes the client it was handed.
        /// </summary>
        private void LoadParticleTypeGroupGroup_wc_DownloadStringCompleted(object sender,
            System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroupGroup_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                ParticleTypeGroupGroup = JsonConvert.DeserializeObject<ParticleTypeGroupGroup>(e.Result);
                OrigParticleTypeGroupGroup = JsonConvert.DeserializeObject<ParticleTypeGroupGroup>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// IsSaving is set before the asynchronous upload starts and is cleared only in the
        /// completion handler. Any call in between shows the message and returns without uploading.
        /// </summary>
        private void UpdateParticleTypeGroupGroup()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress");
                return;
            }

            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += UpdateParticleTypeGroupGroup_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri($"api/lookupmaintenance/UpdateParticleTypeGroupGroup/"),
                JsonConvert.SerializeObject(ParticleTypeGroupGroup));
        }

        /// <summary>
        /// The server's reply replaces the edited copy even when it carries data errors. Only an
        /// error-free reply also becomes the new baseline. CloseView fires only when the save was
        /// started from CloseSave. _closeSave and IsSaving are reset after every outcome, including
        /// a web error or a null reply.
        /// </summary>
        private void UpdateParticleTypeGroupGroup_wc_uploadStringCompleted(object sender,
            System.Net.UploadStringCompletedEventArgs e)
        {
            var wc = (System.Net.WebClient) sender;
            wc.UploadStringCompleted -= UpdateParticleTypeGroupGroup_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                ParticleTypeGroupGroup ptgg =
                    JsonConvert.DeserializeObject<ParticleTypeGroupGroup>(e.Result);
                ParticleTypeGroupGroup = ptgg;

                if (ParticleTypeGroupGroup != null)
                {
                    if (!ParticleTypeGroupGroup.HasErrors)
                    {
                        OrigParticleTypeGroupGroup =
                            JsonConvert.DeserializeObject<ParticleTypeGroupGroup>(e.Result);
                        MessageBox.Show("Particle Type Group Group Added/Updated");

                        if (
                            _closeSave && CloseView != null)
                            CloseView(this, EventArgs.Empty);
                    }
                    else
                    {
                        MessageBox.Show("Particle Type Group Group has data errors");
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
            _closeSave = false;
            IsSaving = false;

        }

        /// <summary>
        /// Returns true when the caller may close at once and false otherwise: while a save runs,
        /// after Yes, or when the prompt gives neither Yes nor No, which also clears _closeSave.
        /// Example: with edits pending and the answer Yes, the upload starts, _closeSave stays
        /// true, and the upload completion later raises CloseView.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show(
                    "Save is progress. " + Environment.NewLine +
                    "Please wait.");
                return false;
            }

            _closeSave = true;

            if (!HasChanges()) return true;

            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?");
            if (result == MessageBoxResult.No)
                return true;

            if (result == MessageBoxResult.Yes)
                UpdateParticleTypeGroupGroup();
            else
                _closeSave = false;

            return false;
        }

        private ParticleTypeGroupGroup _particleTypeGroupGroup;

        public ParticleTypeGroupGroup ParticleTypeGroupGroup
        {
            get { return _particleTypeGroupGroup; }
            set
            {
                if (!Equals(value, ParticleTypeGroupGroup))
                {
                    _particleTypeGroupGroup = value;
                    RaisePropertyChanged(() => ParticleTypeGroupGroup);
                }
            }
        }

        private ParticleTypeGroupGroup _origParticleTypeGroupGroup;

        public ParticleTypeGroupGroup OrigParticleTypeGroupGroup
        {
            get { return _origParticleTypeGroupGroup; }
            set
            {
                if (!Equals(value, OrigParticleTypeGroupGroup))
                {
                    _origParticleTypeGroupGroup = value;
                    RaisePropertyChanged(() => OrigParticleTypeGroupGroup);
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
        #region Disposable

        /// <summary>
        /// Disposes both commands created in SetupCommands.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand?.Dispose();
                CloseCommand?.Dispose();
            }
        }
        #endregion

    }
}
