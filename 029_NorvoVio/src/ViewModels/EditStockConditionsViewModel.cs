/*
 * View model for maintaining stock conditions. On construction it downloads the list as JSON in
 * the background, fills StockConditions and selects the first entry. Whenever a selection is
 * accepted, its code and name are copied into origCode and origName. Changing the selection
 * compares the current item against that copy and asks the user to save, discard or cancel. Saving
 * posts the selected item as JSON, then puts the server's returned copy in its place in the list.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.ObjectModel;
using NorvoVio.Models;
using RalreTra.ViewModels;
using RalreTra.Shared;
using Newtonsoft.Json;
using System.Windows;
using System.Web;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    public class EditStockConditionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Copy of the accepted selection's values. hasChanges compares against it, and the discard
        /// branch of resolvedUnsavedChanges writes it back.
        /// </summary>
        private string origName;
        private int origCode;

        private StockCondition _SelectedStockCondition;
        public StockCondition SelectedStockCondition
        {
            get { return _SelectedStockCondition; }
            set
            {
                // Null is ignored, so the selection can never be cleared through this setter.
                if (!Object.Equals(this.SelectedStockCondition, value))
                {
                    if (value != null)
                    {
                        // When unsaved changes are not resolved, the old item stays selected and
                        // no PropertyChanged is raised.
                        if (!resolvedUnsavedChanges())
                        {
                            return;
                        }

                        _SelectedStockCondition = value;
                        RaisePropertyChanged(() => this.SelectedStockCondition);
                        // An item carrying errors does not replace the copy, so the earlier values
                        // stay as the comparison baseline.
                        if (!value.HasErrors)
                        {
                            origCode = value.ConditionCode;
                            origName = value.ConditionName;
                        }


                    }
                }
            }

        }

        private ObservableCollection<StockCondition> _StockConditions;
        public ObservableCollection<StockCondition> StockConditions
        {
            get { return _StockConditions; }
            set
            {
                this._StockConditions = value;
                RaisePropertyChanged(() => this.StockConditions);
            }
        }

        public EditStockConditionsViewModel()
        {
            LoadStockConditions();
            SetupCommands();
        }

        private void SetupCommands()
        {
            this.CloseCommand = new RelayCommand(CloseCommandExecute);
            this.SaveCommand = new RelayCommand(SaveCommandExecute);
            this.NewStockConditionCommand = new RelayCommand(NewStockConditionCommandExecute);
        }

        private void LoadStockConditions()
        {
            WebClient webClient = WebFactory.ReturnWebClient();
            // The handler detaches itself on completion, so each WebClient fires it only once.
            webClient.DownloadStringCompleted += wc_LoadConditionsCompleted;
            webClient.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/stockconditions/"));
        }
        private void wc_LoadConditionsCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            ((WebClient)sender).DownloadStringCompleted -= wc_LoadConditionsCompleted;
            if (e.Error == null)
            {
                if (e.Result != null)
                {                   
                // The whole collection is replaced. The selection is still null here, so the
                // setter finds no changes and accepts the first item without a prompt.
                StockConditions = JsonConvert.DeserializeObject<ObservableCollection<StockCondition>>(e.Result);
                if (StockConditions.Any())
                {
                    this.SelectedStockCondition = StockConditions.First();
                }
                }
            }
            else
            {
                // On error StockConditions is left unassigned.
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
        

        /// <summary>
        /// Closing only raises CloseView; whatever subscribes to it decides what happens next.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseView != null)
                CloseView(this, new EventArgs());
        }
        #endregion

        private bool hasChanges()
        {
            if (SelectedStockCondition == null)
            {
                return false;
            }

            // A selected item that is no longer in the list, for example one just replaced after a
            // save, never counts as changed.
            if (!StockConditions.Any(v => Object.Equals(v, SelectedStockCondition)))
            {
                return false;
            }

            // For example, with origCode 3 and the code edited to 4 this returns true, even if the
            // name is unchanged.
            return (origCode != SelectedStockCondition.ConditionCode || 
                !string.Equals(origName, SelectedStockCondition.ConditionName) );
            
        }
        public bool resolvedUnsavedChanges()
        {
            if (!hasChanges())
            {
                return true;
            }
            if (isSaving)
            {
                System.Windows.MessageBox.Show("Save in progress.. Please wait");
                return false;
            }
            // Cancel keeps the current item. Yes starts an asynchronous save and still refuses the
            // switch, so the user has to reselect once the save finishes.
            var res = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (res == MessageBoxResult.Cancel)
            {
                return false;
            }
            if (res == MessageBoxResult.Yes)
            {
                SaveStockCondition();
                return false;

            }
            // Choosing No rolls the edits back to the stored copy before allowing the switch.
            SelectedStockCondition.ConditionCode = origCode;
            SelectedStockCondition.ConditionName = origName;
            return true;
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
            
            SaveStockCondition();
        }
        bool isSaving = false;
        int idx;

        private void SaveStockCondition()
        {

            if (isSaving)
                return;
            // The position is stored so the completion handler replaces the same slot, and a
            // second call during a save does nothing.
            idx = this.StockConditions.IndexOf(this.SelectedStockCondition);
            isSaving = true;
            WebClient webClient = WebFactory.ReturnWebClient();
            webClient.UploadStringCompleted += SaveStockConditionUploadCompleted;
            webClient.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/savestockcondition"), JsonConvert.SerializeObject(this.SelectedStockCondition));

        }

        private void SaveStockConditionUploadCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // The flag is cleared before the error check, so a failed save also unblocks saving
            // and switching.
            isSaving = false;
            ((WebClient)sender).UploadStringCompleted -= SaveStockConditionUploadCompleted;
            if (e.Error == null)
            {
                // Set from outside to skip updating the list once the view is closing.
                if (!closing)
                {
                    var sv = JsonConvert.DeserializeObject<StockCondition>(e.Result);
                    this.StockConditions.RemoveAt(idx);
                    this.StockConditions.Insert(idx, sv);
                    // The old object was just removed, so hasChanges reports nothing and the
                    // setter accepts sv without prompting.
                    this.SelectedStockCondition = sv;
                    if (!sv.HasErrors)
                    {
                        System.Windows.MessageBox.Show("Save Complete");
                    }
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);            
            }

        }
        public bool closing = false;
        #endregion
        #region New
        private RelayCommand _NewStockConditionCommand;
        public RelayCommand NewStockConditionCommand
        {
            get { return _NewStockConditionCommand; }
            set
            {
                _NewStockConditionCommand = value;
                RaisePropertyChanged(() => this.NewStockConditionCommand);
            }
        }
        private void NewStockConditionCommandExecute()
        {
            // The new item is added before the switch is attempted. If the prompt is cancelled, it
            // stays in the list unselected.
            var newStockCond = new StockCondition();
            this.StockConditions.Add(newStockCond);
            this.SelectedStockCondition = newStockCond;
        }
        #endregion
    }
}
