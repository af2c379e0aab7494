/*
 * Lets the user move chemicals between two lists, those linked to one drench and all the rest, and
 * then post the linked list to a web API. The constructor wires the commands, stores the drench
 * and loads both lists with blocking downloads; the unlinked list is the full chemical list minus
 * every entry whose ChemicalID is already linked. Linking and unlinking move the current selection
 * between the two collections and set hasChanged, which the save and close paths read. A save
 * uploads asynchronously, and isSaving stays true until the completion handler runs. CloseSave is
 * the shared gate before closing or opening the chemical editor: it blocks while a save is running
 * and offers to save pending changes.
 */
namespace NorvoVio.ViewModels
{
    using Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using ObvoTia;
    using ObvoTia.Helpers;
    using RalreTra.Controls;
    using RalreTra.Shared;
    using RalreTra.ViewModels;
    using TableMaintenanceWindows;

    public class DrenchChemicalMaintenanceViewModel : ViewModelBase
    {
        #region variables

        RelayCommand _LinkChemicalCommand;
        RelayCommand _UnlinkChemicalCommand;
        RelayCommand _CloseCommand;
        RelayCommand _SaveCommand;
        /// <summary>
        /// Set by link and unlink, cleared by a load and as soon as an upload starts, and set again
        /// if the upload reports an error.
        /// </summary>
        public bool hasChanged;
        /// <summary>
        /// True from the moment an upload starts until its completion handler runs; both
        /// SaveCommandExecute and CloseSave refuse to go on while it is set.
        /// </summary>
        bool isSaving;
        RelayCommand _EditChemicalsCommand;
        private Drench _drench;
        private ObservableCollection<Chemical> _linkedChemicals;
        private ObservableCollection<Chemical> _origLinks;
        private Chemical _selectedLinkedChemical;
        private ObservableCollection<Chemical> _unlinkedChemicals;
        private Chemical _selectedUnlinkedChemical;

        #endregion variables

        #region initialization, clean up, loljunk

        public DrenchChemicalMaintenanceViewModel(Drench d)
        {
            // Drench must be assigned before LoadLinkedChemicals, because the load builds its
            // request from Drench.DrenchID.
            SetupCommands();
            Drench = d;
            LoadLinkedChemicals();
        }

        void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            EditChemicalsCommand = new RelayCommand(EditChemicalsCommandExecute);
            SaveCommand = new RelayCommand(SaveCommandExecute);
            // Each execute method runs its own CanExecute check itself before doing any work.
            LinkChemicalCommand = new RelayCommand(LinkChemicalCommandExecute);
            UnlinkChemicalCommand = new RelayCommand(UnlinkChemicalCommandExecute);
        }

        #endregion initialization, clean up, loljunk

        #region Commands

        public RelayCommand LinkChemicalCommand
        {
            get { return _LinkChemicalCommand; }
            set
            {
                _LinkChemicalCommand = value;
                RaisePropertyChanged(() => LinkChemicalCommand);
            }
        }

        bool LinkChemicalCommandCanExecute()
        {
            return SelectedUnlinkedChemical != null;
        }

        void LinkChemicalCommandExecute()
        {
            if (LinkChemicalCommandCanExecute())
            {
                LinkChemical();
            }
        }

        /// <summary>
        /// Moves the selected chemical across and then selects the first one left. Example:
        /// unlinked [A, B, C] with B selected gives linked plus B, unlinked [A, C] and A selected.
        /// If the unlinked list is now empty, the selection is left as it was.
        /// </summary>
        void LinkChemical()
        {
            LinkedChemicals.Add(SelectedUnlinkedChemical);
            UnlinkedChemicals.Remove(SelectedUnlinkedChemical);

            if (UnlinkedChemicals.Any())
                SelectedUnlinkedChemical = UnlinkedChemicals.First();
            hasChanged = true;
        }

        public bool IsSharedDrench
        {
            // A drench with no ClientID counts as shared.
            get { return Drench.ClientID == null; }
        }

        public RelayCommand UnlinkChemicalCommand
        {
            get { return _UnlinkChemicalCommand; }
            set
            {
                _UnlinkChemicalCommand = value;
                RaisePropertyChanged(() => UnlinkChemicalCommand);
            }
        }

        bool UnlinkChemicalCommandCanExecute()
        {
            return SelectedLinkedChemical != null;
        }

        void UnlinkChemicalCommandExecute()
        {
            if (UnlinkChemicalCommandCanExecute())
            {
                UnlinkChemical();
            }
        }

        /// <summary>
        /// Mirror of LinkChemical in the other direction, with the same rule for the selection.
        /// </summary>
        void UnlinkChemical()
        {
            UnlinkedChemicals.Add(SelectedLinkedChemical);
            LinkedChemicals.Remove(SelectedLinkedChemical);

            if (LinkedChemicals.Any())
                SelectedLinkedChemical = LinkedChemicals.First();
            hasChanged = true;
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

        bool CloseCommandCanExecute()
        {
            // This has side effects, since CloseSave may show a prompt or start a save, so it runs
            // only when a close is actually requested.
            return CloseSave();
        }

        void CloseCommandExecute()
        {
            if (CloseCommandCanExecute())
            {
                // The close is only a request raised to whoever subscribed; with no subscriber
                // nothing happens.
                if (CloseView != null)
                    CloseView(this, EventArgs.Empty);
            }
        }

        public event EventHandler CloseView;

        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        bool SaveCommandCanExecute()
        {
            return hasChanged;
        }

        void SaveCommandExecute()
        {
            // The no-changes check runs before the in-progress check, so with nothing changed the
            // user sees "Changes not detected" even while an earlier upload is still running.
            if (!SaveCommandCanExecute())
            {
                MessageBox.Show("Changes not detected");
                return;
            }
            if (isSaving)
            {
                MessageBox.Show("Save in progress");
                return;
            }

            isSaving = true;

            var wc = WebFactory.ReturnWebClient();
            // The handler is detached again inside save_wc_UploadStringCompleted, so a reused
            // client does not collect duplicate handlers.
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(save_wc_UploadStringCompleted);

            // The drench ID goes in the query string and the linked list is sent as the JSON body;
            // the chems parameter is left empty.
            wc.UploadStringAsync(
                WebFactory.BuildUri("api/lookupmaintenance/updateDrenchChemicalLinks/?drench=" + Drench.DrenchID.ToString() + "&chems="),
                    JsonConvert.SerializeObject(LinkedChemicals));

            // Cleared when the upload starts, not when it succeeds; the error path in the
            // completion handler sets it again.
            hasChanged = false;
        }

        void save_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Clearing isSaving first means the user can save or close again once the server has
            // answered, whatever the outcome.
            isSaving = false;
            ((WebClient)sender).UploadStringCompleted -= save_wc_UploadStringCompleted;
            if (e.Error == null)
            {
                MessageBox.Show("Chemical links saved.");
                return;
            }
            else
            {
                // Setting the flag again lets the user retry the save, and makes CloseSave prompt
                // again instead of closing and losing the links.
                hasChanged = true;
                WebErrorHelper.ProcessWebError(e.Error);
            }
        }

        public RelayCommand EditChemicalsCommand
        {
            get { return _EditChemicalsCommand; }
            set
            {
                _EditChemicalsCommand = value;
                RaisePropertyChanged(() => EditChemicalsCommand);
            }
        }

        void EditChemicalsCommandExecute()
        {
            // Pending link changes are saved or dropped before the chemical editor opens.
            // Afterwards both lists are reloaded so they show edited or new chemicals, and any
            // link changes the user chose not to save are lost.
            if (CloseSave())
            {
                var win = new ChemicalMaintenanceWindow();
                win.ShowDialog();
                LoadLinkedChemicals();
            }
        }

        public void LoadLinkedChemicals()
        {
            // Both downloads are synchronous and block the caller until the server responds; a
            // failed download throws straight out of this method and out of the constructor.
            var wc = WebFactory.ReturnWebClient();

            LinkedChemicals = JsonConvert.DeserializeObject<ObservableCollection<Chemical>>(
                wc.DownloadString(WebFactory.BuildUri("api/lookupmaintenance/GetChemicalsByDrenchID/?id=" + Drench.DrenchID.ToString())));
            var all = JsonConvert.DeserializeObject<ObservableCollection<Chemical>>(
                wc.DownloadString(WebFactory.BuildUri("api/lookupmaintenance/AllChemicals")));

            // Removes each linked chemical from the full list by ChemicalID. Example: all [1, 2,
            // 3, 4] and linked [2, 4] leave unlinked [1, 3]. A linked ID missing from the full
            // list gives null, and removing null changes nothing. SingleOrDefault throws if the
            // full list holds the same ID twice.
            foreach(var c in LinkedChemicals)
            {
                var lc = all.SingleOrDefault(x => x.ChemicalID == c.ChemicalID);
                all.Remove(lc);
            }
            UnlinkedChemicals = all;
            if(LinkedChemicals.Any())
                SelectedLinkedChemical = LinkedChemicals.First();
            if(UnlinkedChemicals.Any())
                SelectedUnlinkedChemical = UnlinkedChemicals.First();
            // A fresh load from the server counts as having no unsaved changes.
            hasChanged = false;
        }

        #endregion commands

        #region properties

        public Drench Drench
        {
            get { return _drench; }
            set
            {
                // These setters skip raising a notification when the new value is equal to the old
                // one; for chemicals this depends on how Chemical defines equality.
                if (Equals(value, Drench)) return;
                _drench = value;
                RaisePropertyChanged(() => Drench);
            }
        }

        public ObservableCollection<Chemical> LinkedChemicals
        {
            get { return _linkedChemicals; }
            set
            {
                if (Equals(value, LinkedChemicals)) return;
                _linkedChemicals = value;
                RaisePropertyChanged(() => LinkedChemicals);
            }
        }

        public ObservableCollection<Chemical> OrigLinks
        {
            get { return _origLinks; }
            set
            {
                if (Equals(value, OrigLinks)) return;
                _origLinks = value;
                RaisePropertyChanged(() => OrigLinks);
            }
        }

        public Chemical SelectedLinkedChemical
        {
            get { return _selectedLinkedChemical; }
            set
            {
                if (Equals(value, SelectedLinkedChemical)) return;
                _selectedLinkedChemical = value;
                RaisePropertyChanged(() => SelectedLinkedChemical);
            }
        }

        public ObservableCollection<Chemical> UnlinkedChemicals
        {
            get { return _unlinkedChemicals; }
            set
            {
                if (Equals(value, UnlinkedChemicals)) return;
                _unlinkedChemicals = value;
                RaisePropertyChanged(() => UnlinkedChemicals);
            }
        }

        public Chemical SelectedUnlinkedChemical
        {
            get { return _selectedUnlinkedChemical; }
            set
            {
                if (Equals(value, SelectedUnlinkedChemical)) return;
                _selectedUnlinkedChemical = value;
                RaisePropertyChanged(() => SelectedUnlinkedChemical);
            }
        }

        #endregion properties

        #region Methods

        /// <summary>
        /// Returns true when the caller may go on, false when it must stop. Stopping happens while
        /// a save is running or when the prompt returns anything other than Yes or No.
        /// </summary>
        public bool CloseSave()
        {
            if (isSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please Wait.");
                return false;
            }
            if (!hasChanged)
                return true;
            MessageBoxResult res = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (res == MessageBoxResult.No)
                return true;
            else if (res == MessageBoxResult.Yes)
            {
                // This only starts the upload, so the caller goes on at once, before the server
                // has replied; a later error surfaces through the completion handler.
                SaveCommandExecute();
                return true;
            }
            else
                return false;
        }

        #endregion methods

        #region Disposing

        /// <summary>
        /// All five commands are disposed only on the disposing path; each null check covers a
        /// command that was never created.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (CloseCommand != null)
                    CloseCommand.Dispose();
                if (EditChemicalsCommand != null)
                    EditChemicalsCommand.Dispose();
                if (SaveCommand != null)
                    SaveCommand.Dispose();
                if (LinkChemicalCommand != null)
                    LinkChemicalCommand.Dispose();
                if (UnlinkChemicalCommand != null)
                    UnlinkChemicalCommand.Dispose();
            }
        }
        #endregion disposing
    }
}
