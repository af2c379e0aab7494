/*
 * Backs a dialog that edits one link between a particle type group and an animal type, fetching
 * and saving it as JSON through the lookup maintenance web API. The host first calls
 * NewAnimalTypeParticleTypeGroup or LoadAnimalTypeParticleTypeGroup. Each fills both
 * AnimalTypeParticleTypeGroup, the working copy bound for editing, and
 * OrigAnimalTypeParticleTypeGroup, a separate baseline that HasChanges compares against. The
 * active animal types lookup is requested as soon as the object is built. Saving and closing share
 * IsSaving and _closeSave: a close that prompts and then saves is finished by the upload's
 * completion handler, which raises CloseView only after a save without data errors.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using NorvoVio.Helpers;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.ViewModels;
using RalreTra.Shared;

namespace NorvoVio.ViewModels
{
    public class ParticleTypeGroupAnimalTypeViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// The lookup request starts here while the record is loaded later by the host, so the two
        /// replies may arrive in either order.
        /// </summary>
        public ParticleTypeGroupAnimalTypeViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        #region Setup Commands
        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
        }
        #endregion Setup Commands

        #endregion Constructor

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
                RaisePropertyChanged(()=>UpdateCommand);
            }
        }        
        /// <summary>
        /// Saving is allowed only when the working copy differs from the baseline according to
        /// HasChanges.
        /// </summary>
        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }
        /// <summary>
        /// Only the execute delegate is given to RelayCommand, so the change check is made here
        /// when the command runs and reported with a message.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (!UpdateCommandCanExecute())
            {
                MessageBox.Show("No changes detected");
            }
            else
            {
                UpdateAnimalTypeParticleTypeGroup();
            }
        }
        #endregion UpdateCommand

        #region CloseCommand
        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(()=>CloseCommand);
            }
        }        
        private bool CloseCommandCanExecute()
        {
            return true;
        }
        /// <summary>
        /// Closing goes through CloseSave. If it returns false (a save is in progress, a save was
        /// just started, or the prompt was cancelled) the view stays open; for a started save, the
        /// upload completion raises CloseView instead.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (!CloseCommandCanExecute())
            {
                return;
            }
            if (!CloseSave())
            {
                return;
            }
            if(CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }

        }
        public event EventHandler CloseView;
        #endregion CloseCommand

        #region Lookups

        private void LoadLookups()
        {
            LoadAnimalTypes();
        }

        private void LoadAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadAnimalTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveAnimalTypes/"));
        }

        /// <summary>
        /// Each request gets its own client, which this handler unhooks and disposes, so a client
        /// serves one request only.
        /// </summary>
        void LoadAnimalTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadAnimalTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                AnimalTypes = JsonConvert.DeserializeObject<IEnumerable<AnimalType>>(e.Result);
            }
            else
            {
                // On failure AnimalTypes keeps its previous value, which is null if no earlier
                // load succeeded.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion Lookups

        #region HasChanges

        /// <summary>
        /// Passes the baseline first and the working copy second; the result drives both
        /// UpdateCommandExecute and CloseSave.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigAnimalTypeParticleTypeGroup, AnimalTypeParticleTypeGroup);
        }
        #endregion HasChanges

        #region Load View

        #region New View

        /// <summary>
        /// The working copy and baseline are separate instances with the same group id, so edits in
        /// the form never reach the baseline. GroupName is set only here; loading an existing
        /// record leaves it unchanged.
        /// </summary>
        public void NewAnimalTypeParticleTypeGroup(int groupId, string groupName)
        {
            GroupName = groupName;
            AnimalTypeParticleTypeGroup = new AnimalTypeParticleTypeGroup(){ParticleTypeGroupId = groupId};
            OrigAnimalTypeParticleTypeGroup = new AnimalTypeParticleTypeGroup(){ParticleTypeGroupId = groupId};
        }
        #endregion New View

        #region Existing View

        public void LoadAnimalTypeParticleTypeGroup(int id)
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeGroupAnimalType_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri(string.Format("api/lookupmaintenance/AnimalTypeParticleTypeGroup/{0}",
                                                  id)));
        }

        void LoadParticleTypeGroupAnimalType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeGroupAnimalType_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The reply is deserialized twice to get two independent objects; assigning one
                // object to both properties would make every edit appear in the baseline as well.
                AnimalTypeParticleTypeGroup = JsonConvert.DeserializeObject<AnimalTypeParticleTypeGroup>(e.Result);
                OrigAnimalTypeParticleTypeGroup = JsonConvert.DeserializeObject<AnimalTypeParticleTypeGroup>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion Existing View
        #endregion Load View

        #region Save Changes

        /// <summary>
        /// Set by CloseSave when a close is under way, read by the upload completion to decide
        /// whether to raise CloseView, and cleared when that completion finishes.
        /// </summary>
        private bool _closeSave;

        private void UpdateAnimalTypeParticleTypeGroup()
        {
            // Prevents a second upload while one is pending; IsSaving is cleared only at the end
            // of the upload completion handler, on success or failure.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress");
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += UpdateAnimalTypeParticleTypeGroup_wc_uploadStringCompleted;
            // The whole working copy is sent as JSON, and the reply, whatever it holds, replaces
            // the working copy in the completion handler.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/UpdateAnimalTypeParticleTypeGroup/"),
                JsonConvert.SerializeObject(AnimalTypeParticleTypeGroup));
        }

        void UpdateAnimalTypeParticleTypeGroup_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= UpdateAnimalTypeParticleTypeGroup_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                AnimalTypeParticleTypeGroup =
                    JsonConvert.DeserializeObject<AnimalTypeParticleTypeGroup>(e.Result);
                // If the reply deserializes to null, the working copy becomes null, the baseline
                // is kept, no message is shown and the view stays open.
                if (AnimalTypeParticleTypeGroup != null)
                {
                    if (!AnimalTypeParticleTypeGroup.HasErrors)
                    {
                        // The baseline is rebuilt from the same reply only after a save without
                        // errors. After an error reply, the working copy holds the returned
                        // version while the baseline keeps the old one.
                        OrigAnimalTypeParticleTypeGroup =
                            JsonConvert.DeserializeObject<AnimalTypeParticleTypeGroup>(
                                e.Result);
                        MessageBox.Show("Animal Type Particle Type Group Added/Updated");
                        // Example: the user closes with unsaved edits and answers Yes; CloseSave
                        // set _closeSave and returned false, and here the successful save raises
                        // CloseView to finish that close.
                        if (_closeSave && CloseView != null)
                        {
                            CloseView(this, EventArgs.Empty);
                        }

                    }
                    else
                    {
                        MessageBox.Show("Animal Type Particle Type Group has data errors");
                        _closeSave = false;
                    }

                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
            // Reset on every path, so a later plain Update never closes the view.
            _closeSave = false;
            IsSaving = false;
        }

        /// <summary>
        /// Returns true when the view may close now. With no changes it returns true at once.
        /// Answering No returns true and discards the edits. Answering Yes starts an upload and
        /// returns false, and that upload's completion finishes the close. Any other answer clears
        /// _closeSave and returns false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            _closeSave = true;
            if (!HasChanges())
            {
                return true;
            }
            var answer = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (answer == MessageBoxResult.No)
            {
                return true;
            }
            if (answer == MessageBoxResult.Yes)
            {
                UpdateAnimalTypeParticleTypeGroup();
            }
            else
            {
                _closeSave = false;
            }
            return false;

        }
        #endregion Save Changes

        public AnimalTypeParticleTypeGroup AnimalTypeParticleTypeGroup
        {
            get { return _animalTypeParticleTypeGroup; }
            set
            {
                if (!Equals(value, AnimalTypeParticleTypeGroup))
                {
                    _animalTypeParticleTypeGroup = value;
                    RaisePropertyChanged(()=>AnimalTypeParticleTypeGroup);
                }
            }
        }

        public AnimalTypeParticleTypeGroup OrigAnimalTypeParticleTypeGroup
        {
            get { return _origAnimalTypeParticleTypeGroup; }
            set
            {
                if (!Equals(value, OrigAnimalTypeParticleTypeGroup))
                {
                    _origAnimalTypeParticleTypeGroup = value;
                    RaisePropertyChanged(()=>OrigAnimalTypeParticleTypeGroup);
                }
            }
        }

        private AnimalTypeParticleTypeGroup _animalTypeParticleTypeGroup;
        private AnimalTypeParticleTypeGroup _origAnimalTypeParticleTypeGroup;

        #region IsSaving

        private bool _isSaving;

        /// <summary>
        /// Besides guarding uploads, CloseSave refuses to close while this is true.
        /// </summary>
        public bool IsSaving
        {
            get { return _isSaving; }
            set
            {
                if (!Equals(value, IsSaving))
                {
                    _isSaving = value;
                    RaisePropertyChanged(()=>IsSaving);
                }
            }
        }
        #endregion IsSaving

        #region GroupName

        private string _groupName;

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (!Equals(value, GroupName))
                {
                    _groupName = value;
                    RaisePropertyChanged(()=>GroupName);
                }
            }
        }

        #endregion GroupName

        #region LookUps
        private IEnumerable<AnimalType> _animalTypes;

        public IEnumerable<AnimalType> AnimalTypes
        {
            get { return _animalTypes; }
            set
            {
                if (!Equals(value, AnimalTypes))
                {
                    _animalTypes = value;
                    RaisePropertyChanged(()=>AnimalTypes);
                }
            }
        }
        #endregion LookUps

        /// <summary>
        /// Only the two commands are disposed; a request still in flight disposes its own client
        /// when it completes.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (UpdateCommand != null)
                {
                    UpdateCommand.Dispose();
                }

                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                }
            }
        }

    }
}
