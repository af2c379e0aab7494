/*
 * Edits which animal types are linked to one drench for an agent by moving them between two lists,
 * then posting the linked list to a web service. Construction fetches the agent's drenches.
 * Choosing a drench through SelectedDrench fetches every animal type, then the drench's linked
 * types, and strips the linked ones from the first list so each type appears on one side only. Add
 * and Remove move the selected item across and set hasChanges, but nothing reaches the server
 * until Save uploads DrenchAnimalTypes as JSON. hasChanges and isSaving are shared by Save, its
 * completion handler and CloseSave, which use them to decide whether closing needs a prompt or
 * must wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Net;

using Newtonsoft.Json;
using RalreTra.ViewModels;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.Controls;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class AnimalTypeDrenchMaintenanceViewModel : ViewModelBase
    {
        /// <summary>
        /// Agent whose drenches are listed; set once at construction and sent as the AgentID query
        /// value.
        /// </summary>
        int AgentID;
        
        private Boolean _IsUpdating;
        private RelayCommand _AddCommand;
        private RelayCommand _CloseCommand;
        private RelayCommand _RemoveCommand;
        
        private RelayCommand _SaveCommand;
        
        /// <summary>
        /// Set by Add and Remove, cleared when a save request starts or the drench list loads, and
        /// set again if the upload fails, so CloseSave knows whether to prompt.
        /// </summary>
        private Boolean hasChanges;
        /// <summary>
        /// True from the start of an upload until its completion handler runs; it blocks a second
        /// save and makes CloseSave refuse to close.
        /// </summary>
        private Boolean isSaving;

        private DrenchCollection _Drenches;
        private AnimalTypeCollection _AnimalTypes;
        private AnimalTypeCollection _DrenchAnimalTypes;
        private AnimalType _selectedDrenchAnimalType;
        private Drench _selectedDrench;
        private AnimalType _SelectedAnimalType;
        private String _AnimalName;
        private String _DrenchName;
        /// <summary>
        /// Commands are built first; LoadLookups only starts an asynchronous request, so Drenches
        /// is still unset when the constructor returns.
        /// </summary>
        public AnimalTypeDrenchMaintenanceViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }
        void LoadLookups()
        {
            LoadDrenches();
        }

        void SetupCommands()
        {
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            
            AddCommand = new RelayCommand(AddCommandExecute);
            
            SaveCommand = new RelayCommand(SaveCommandExecute);
            

            CloseCommand = new RelayCommand(CloseCommandExecute);
            
        }

        public Boolean IsUpdating
        {
            get
            {
                return _IsUpdating;
            }
            set
            {
                if (value != this.IsUpdating)
                {
                    _IsUpdating = value;
                    this.RaisePropertyChanged(() => this.IsUpdating);
                }
            }
        }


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
        /// Used as a guard inside AddCommandExecute; it is false when no animal type is selected on
        /// the unlinked side.
        /// </summary>
        private Boolean AddCommandCanExecute()
        {
            if (SelectedAnimalType == null) return false;
            if (SelectedAnimalType == null) return false;
            return true;
        }

        /// <summary>
        /// Moves the selected type from the unlinked list to the linked list in memory only;
        /// nothing is sent until Save. The selection then jumps to the first remaining unlinked
        /// type so repeated clicks keep adding; with [A, B] and A selected, one click leaves [B]
        /// with B selected.
        /// </summary>
        private void AddCommandExecute()
        {
            if (!AddCommandCanExecute()) return;
            DrenchAnimalTypes.Add(SelectedAnimalType);
            AnimalTypes.Remove(SelectedAnimalType);
            if (AnimalTypes.Any())
            {
                SelectedAnimalType = AnimalTypes.First();
            }
            hasChanges = true;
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

        /// <summary>
        /// Returns whether the view may close. It returns false while a save is running. With
        /// unsaved changes, No discards them and returns true, while Yes starts an asynchronous
        /// save and returns false so the view stays open until the save finishes. Any other answer
        /// returns false, and with no changes the result is true.
        /// </summary>
        public Boolean CloseSave()
        {
            if (isSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please Wait.");
                return false;
            }
            else if(hasChanges)
            {
                MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No",
                "Do you wish to save changes?", true, true);
                if (result == MessageBoxResult.No) return true;
                if (result == MessageBoxResult.Yes)
                {
                    SaveCommandExecute();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raises CloseView only when CloseSave allows it; whatever subscribes to CloseView does
        /// the actual closing.
        /// </summary>
        public void CloseCommandExecute()
        {
            if (CloseSave())
            {
                // close gui.
                if (CloseView != null) CloseView(this, EventArgs.Empty);
            }
            return;
        }

        public event EventHandler CloseView;

        public RelayCommand RemoveCommand
        {
            get { return _RemoveCommand; }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);
            }
        }

        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }
        /// <summary>
        /// Posts DrenchAnimalTypes as JSON for SelectedDrench, which must be set because its
        /// DrenchID goes into the query. If there are no changes, nothing is sent; a save already
        /// running also blocks this one.
        /// </summary>
        public void SaveCommandExecute()
        {
            if (hasChanges == false)
            {
                MessageBox.Show("Changes not detected");
                return;
            }
            if (isSaving == true)
            {
                MessageBox.Show("Save in progress");
                return;
            }
            // Set before the request starts so a click that arrives before completion is refused.
            isSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += save_wc_UploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateAnimalDrenchLinks/" +
                "?drench=" + SelectedDrench.DrenchID.ToString() +
                "&chems="),
            JsonConvert.SerializeObject(DrenchAnimalTypes));
            // Cleared as soon as the upload starts; the completion handler sets it back on error
            // so the edits still count as unsaved.
            hasChanges = false;
        }

        /// <summary>
        /// Clears isSaving first so a later save is possible whether or not this one failed, and
        /// detaches itself from the web client before reporting the outcome.
        /// </summary>
        private void save_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            isSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= save_wc_UploadStringCompleted;
            if (e.Error == null) 
            {
                MessageBox.Show("Drench links saved.");
            }
            else
            {
                hasChanges = true;
                WebErrorHelper.ProcessWebError(e.Error);
            }
            return;
        }

        private Boolean RemoveCommandCanExecute()
        {
            if (SelectedDrenchAnimalType == null) return false;
            return true;
        }

        /// <summary>
        /// Mirror of Add: puts the selected linked type back into the unlinked list, selects the
        /// first remaining linked type and marks changes.
        /// </summary>
        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute()) return;
            AnimalTypes.Add(SelectedDrenchAnimalType);
            DrenchAnimalTypes.Remove(SelectedDrenchAnimalType);
            if (DrenchAnimalTypes.Any())
            {
                SelectedDrenchAnimalType = DrenchAnimalTypes.First();
            }
            hasChanges = true;
        }
        /// <summary>
        /// The only load done at construction; the animal type lists wait until a drench is
        /// selected.
        /// </summary>
        private void LoadDrenches()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Drenches_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                     "api/lookupmaintenance/Drenches/" +
                    "?AgentID=" + AgentID.ToString()
             ));
        }
        
    
      
        private void wc_Drenches_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Drenches_DownloadStringCompleted;
            // A successful load resets hasChanges, since no links have been edited yet.
            if (e.Error == null)
            {
                Drenches =
                    JsonConvert.DeserializeObject<DrenchCollection>(e.Result);
                hasChanges = false;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Called from the SelectedDrench setter; fetches every animal type, not only those for the
        /// drench, and its handler chains into LoadDrenchAnimalTypes.
        /// </summary>
        private void LoadAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Animals_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                     "api/lookupmaintenance/AnimalTypes/"
             ));
        }

        private void wc_Animals_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Animals_DownloadStringCompleted;
            if (e.Error != null)
            {
                WebErrorHelper.ProcessWebError(e.Error);
                return;
            }
            AnimalTypes =
                JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            // Preselects the first entry so Add has a target; an empty list leaves the previous
            // selection in place.
            if (AnimalTypes.Any())
            {
                SelectedAnimalType = AnimalTypes.First();
            }

            // Started only after AnimalTypes is assigned, because the linked-types handler removes
            // entries from that list.
            LoadDrenchAnimalTypes();
        }

        /// <summary>
        /// Needs SelectedDrench to be set; it is reached only through the chain started by the
        /// SelectedDrench setter.
        /// </summary>
        private void LoadDrenchAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_DrenchAnimalsDownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                     "api/lookupmaintenance/AnimalTypeFromDrench/" +
                    "?drenchID=" + SelectedDrench.DrenchID.ToString()
             ));
        }

        private void wc_DrenchAnimalsDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_DrenchAnimalsDownloadStringCompleted;
            if (e.Error != null)
            {
                WebErrorHelper.ProcessWebError(e.Error);
                return;
            }
            DrenchAnimalTypes =
                JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            // Matches by AnimalTypeID because the linked list is freshly deserialized, so its
            // objects are separate instances from those in AnimalTypes. SingleOrDefault throws if
            // one ID appears twice in AnimalTypes.
            foreach (var item in DrenchAnimalTypes)
            {
                AnimalType at = AnimalTypes.SingleOrDefault(x => x.AnimalTypeID == item.AnimalTypeID);
                AnimalTypes.Remove(at);
            }
        }

        public DrenchCollection Drenches
        {
            get { return _Drenches; }
            set
            {
                if (!Object.Equals(value, Drenches))
                {
                    _Drenches = value;
                    RaisePropertyChanged(() => Drenches);
                }
            }
        }
        public AnimalTypeCollection AnimalTypes
        {
            get { return _AnimalTypes; }
            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    _AnimalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }
        public AnimalTypeCollection DrenchAnimalTypes
        {
            get { return _DrenchAnimalTypes; }
            set
            {
                if (!Object.Equals(value, DrenchAnimalTypes))
                {
                    _DrenchAnimalTypes = value;
                    RaisePropertyChanged(() => DrenchAnimalTypes);
                }
            }
        }

        public AnimalType SelectedDrenchAnimalType
        {
            get { return _selectedDrenchAnimalType; }
            set
            {
                if (!Object.Equals(value, SelectedDrenchAnimalType))
                {
                    _selectedDrenchAnimalType = value;
                    RaisePropertyChanged(() => SelectedDrenchAnimalType);
                }
            }
        }
        /// <summary>
        /// Changing the drench reloads both animal type lists. Assigning an equal drench raises
        /// nothing and reloads nothing, because of the Equals check.
        /// </summary>
        public Drench SelectedDrench
        {
            get { return _selectedDrench; }
            set
            {
                if (!Object.Equals(value, SelectedDrench))
                {
                    _selectedDrench = value;
                    RaisePropertyChanged(() => SelectedDrench);
                    LoadAnimalTypes();
                }
            }
        }
        public AnimalType SelectedAnimalType
        {
            get { return _SelectedAnimalType; }
            set
            {
                if (!Object.Equals(value, SelectedAnimalType))
                {
                    _SelectedAnimalType = value;
                    RaisePropertyChanged(() => SelectedAnimalType);
                }
            }
        }
        public String AnimalName
        {
            get { return _AnimalName; }
            set
            {
                if (!String.Equals(value, AnimalName))
                {
                    _AnimalName = value;
                    RaisePropertyChanged(() => AnimalName);
                }
            }
        }
        public String DrenchName
        {
            get { return _DrenchName; }
            set
            {
                if (!String.Equals(value, DrenchName))
                {
                    _DrenchName = value;
                    RaisePropertyChanged(() => DrenchName);
                }
            }
        }
        /// <summary>
        /// When disposing is true, releases the add and remove commands.
        /// </summary>
        protected override void DoDispose(Boolean disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose();
                RemoveCommand.Dispose();
            }
        }
    }
}
