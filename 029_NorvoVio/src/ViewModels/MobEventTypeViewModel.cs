using System;
using System.Linq;
using System.Net;
using System.Collections.ObjectModel;
using NorvoVio.Models;
using RalreTra.ViewModels;
using RalreTra.Shared;
using Newtonsoft.Json;
using System.Windows;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Mob event types table, kept like the stock conditions: the list comes from and each save
    /// goes to the lab web API's lookup maintenance.
    /// </summary>
    public class MobEventTypeViewModel : ViewModelBase
    {
        private string origName;

        private MobEventType _SelectedMobEventType;
        public MobEventType SelectedMobEventType
        {
            get { return _SelectedMobEventType; }
            set
            {
                if (!Object.Equals(this.SelectedMobEventType, value))
                {
                    // A null value is ignored, so the selection can never be cleared through this
                    // setter.
                    if (value != null)
                    {
                        // Checked before the backing field changes, so it looks at the item being
                        // left. If it returns false, the old selection stays.
                        if (!resolvedUnsavedChanges())
                        {
                            return;
                        }

                        _SelectedMobEventType = value;
                        RaisePropertyChanged(() => this.SelectedMobEventType);
                        // The baseline is only captured for items without errors.
                        if (!value.HasErrors)
                        {
                            origName = value.EventTypeName;
                        }
                    }
                }
            }
        }

        private ObservableCollection<MobEventType> _MobEventTypes;
        public ObservableCollection<MobEventType> MobEventTypes
        {
            get { return _MobEventTypes; }
            set
            {
                this._MobEventTypes = value;
                RaisePropertyChanged(() => this.MobEventTypes);
            }
        }

        public MobEventTypeViewModel()
        {
            LoadMobEventTypes();
            SetupCommands();
        }

        private void SetupCommands()
        {
            this.CloseCommand = new RelayCommand(CloseCommandExecute);
            this.SaveCommand = new RelayCommand(SaveCommandExecute);
            this.NewMobEventTypeCommand = new RelayCommand(NewMobEventTypeCommandExecute);
        }

        private void LoadMobEventTypes()
        {
            WebClient webClient = WebFactory.ReturnWebClient();
            webClient.DownloadStringCompleted += wc_LoadMobEventTypesCompleted;
            webClient.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/mobeventtypes/"));
        }
        private void wc_LoadMobEventTypesCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            ((WebClient)sender).DownloadStringCompleted -= wc_LoadMobEventTypesCompleted;
            if (e.Error == null)
            {
                if (e.Result != null)
                {
                    MobEventTypes = JsonConvert.DeserializeObject<ObservableCollection<MobEventType>>(e.Result);
                    if (MobEventTypes.Any())
                    {
                        this.SelectedMobEventType = MobEventTypes.First();
                    }
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
        }
        #region CommandFunctions
        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => this.CloseCommand);
            }
        }

        public event EventHandler CloseView;

        private void CloseCommandExecute()
        {
            if (CloseView != null)
                CloseView(this, new EventArgs());
        }
        #endregion

        private bool hasChanges()
        {
            if (SelectedMobEventType == null)
            {
                return false;
            }

            // An item no longer in the list counts as unchanged, so re-selecting the server's copy
            // after a save does not prompt.
            if (!MobEventTypes.Any(v => Object.Equals(v, SelectedMobEventType)))
            {
                return false;
            }

            return !string.Equals(origName, SelectedMobEventType.EventTypeName);
        }
        public bool resolvedUnsavedChanges()
        {
            if (!hasChanges())
            {
                return true;
            }
            if (isSaving)
            {
                ShowMessage("Save in progress.. Please wait");
                return false;
            }
            // Cancel keeps the current item. Yes starts a save and keeps it (its completion
            // selects the saved item). No discards the edits and allows the switch.
            var res = AskSaveChanges();
            if (res == null)
            {
                return false;
            }
            if (res == true)
            {
                SaveMobEventType();
                return false;
            }
            SelectedMobEventType.EventTypeName = origName;
            return true;
        }

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        /// <summary>
        /// The save prompt: Yes gives true, No false, Cancel null.
        /// </summary>
        protected virtual bool? AskSaveChanges()
        {
            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            return result == MessageBoxResult.Yes ? true : result == MessageBoxResult.No ? false : null;
        }

        #region  Save

        private RelayCommand _SaveCommand;
        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => this.SaveCommand);
            }
        }
        private void SaveCommandExecute()
        {
            SaveMobEventType();
        }
        bool isSaving = false;
        int idx;

        private void SaveMobEventType()
        {
            if (isSaving)
                return;
            // The completion handler swaps the server's copy into the slot the item had when the
            // save started.
            idx = this.MobEventTypes.IndexOf(this.SelectedMobEventType);
            isSaving = true;
            WebClient webClient = WebFactory.ReturnWebClient();
            webClient.UploadStringCompleted += SaveMobEventTypeUploadCompleted;
            webClient.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/savemobeventtype"), JsonConvert.SerializeObject(this.SelectedMobEventType));
        }

        private void SaveMobEventTypeUploadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            isSaving = false;
            ((WebClient)sender).UploadStringCompleted -= SaveMobEventTypeUploadCompleted;
            if (e.Error == null)
            {
                var sv = JsonConvert.DeserializeObject<MobEventType>(e.Result);
                this.MobEventTypes.RemoveAt(idx);
                this.MobEventTypes.Insert(idx, sv);
                this.SelectedMobEventType = sv;
                if (!sv.HasErrors)
                {
                    ShowMessage("Save Complete");
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
        }
        #endregion
        #region New
        private RelayCommand _NewMobEventTypeCommand;
        public RelayCommand NewMobEventTypeCommand
        {
            get { return _NewMobEventTypeCommand; }
            set
            {
                _NewMobEventTypeCommand = value;
                RaisePropertyChanged(() => this.NewMobEventTypeCommand);
            }
        }
        private void NewMobEventTypeCommandExecute()
        {
            var newMobEventType = new MobEventType();
            // Added before it is selected: if the prompt blocks the switch, it stays in the list
            // unselected.
            this.MobEventTypes.Add(newMobEventType);
            this.SelectedMobEventType = newMobEventType;
        }
        #endregion
    }
}
