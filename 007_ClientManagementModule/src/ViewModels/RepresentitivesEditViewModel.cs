/*
 * Edits which contacts act as representatives of one company, keeping local edits in a change log
 * until they are saved. SelectContacts stores a loader and two outer callbacks, then fills
 * SelectedReps from the loader and enables cross-thread access to it. The select-contacts command
 * opens a contact picker with add and remove functions. These run on worker tasks, update
 * SelectedReps and the log, and then call the stored callbacks. SaveChanges replays the log
 * against the representatives service and clears it, and the save command is enabled only while
 * the log has entries. SearchString filters the collection view that the bindings use.
 */
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.ViewModels.ItemViewModels;
using ClientManagementModule.ViewModels.ItemViewModels.Changes;
using ClientManagementModule.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class RepresentitivesEditViewModel: ViewModelBaseExtendedBase
    {
        /// <summary>
        /// Set only by SelectContacts, and read again only when the list is reloaded there.
        /// </summary>
        private Func<Task<IEnumerable<ClientManagementModule.Shared.Models.Contacts.Representitive>>> SelectedRepsFunction;
        /// <summary>
        /// Outer callbacks run after the local list has changed; when they are null, only local
        /// state changes.
        /// </summary>
        private Func<int, Task> AddRepAction;
        private Func<int, Task> RemoveRepAction;
        private IContactService ContactService;
        private IRepresentitvesService RepresentitvesService;
        private String _SearchString;
        /// <summary>
        /// Written on each new representative; it stays 0 unless LoadCompanyRepresentitives runs
        /// first.
        /// </summary>
        private int CompanyId;
        private ObservableCollection<RepresentitiveItemViewModel> _SelectedReps;
        /// <summary>
        /// Pending edits in call order: Added_Value entries carry the new item as owner with id -1,
        /// and Deleted_Value entries carry the stored id and no owner.
        /// </summary>
        private List<ChangeLogItem> Representitives_Changes = new List<ChangeLogItem>();

        public RepresentitivesEditViewModel(IContactService contactService, IRepresentitvesService representitiveService)
        {
            ContactService = contactService;
            RepresentitvesService = representitiveService;

            SetupCommands();
        }

        public String SearchString
        {
            get { return _SearchString; }
            set
            {
                // Assigning null throws here, because Equals is called on the new value.
                if (!value.Equals(_SearchString))
                {
                    _SearchString = value;
                    // Reinstalling Filter makes the default view test every item again against the
                    // new text.
                    StartSearchWait();
                    this.RaisePropertyChanged(() => this.SearchString);
                }
            }
        }

        public void LoadCompanyRepresentitives(int companyid)
        {
            // Only records the id; nothing is loaded here.
            CompanyId = companyid;
        }

        public ObservableCollection<RepresentitiveItemViewModel> SelectedReps
        {
            get
            {
                return _SelectedReps;
            }
            set
            {
                _SelectedReps = value;
                RaisePropertyChanged("SelectedReps");
            }
        }

        private bool Filter(object item)
        {
            RepresentitiveItemViewModel r = item as RepresentitiveItemViewModel;

            // A representative whose contact is still loading is kept in the list.
            if (r == null || r.Contact == null)
            {
                return true;
            }

            // Matching ignores case by upper-casing both sides; a null SearchString throws here,
            // and a contact field that is not set never matches.
            string q = SearchString.ToUpper();

            return ((r.Contact.FirstName != null && r.Contact.FirstName.ToUpper().Contains(q)) || (r.Contact.LastName != null && r.Contact.LastName.ToUpper().Contains(q)))
                    || (r.Contact.Email != null && r.Contact.Email.ToUpper().Contains(q)) || (r.Contact.PhoneMobile != null && r.Contact.PhoneMobile.ToUpper().Contains(q))
                    || (r.Contact.PhoneLandLine != null && r.Contact.PhoneLandLine.ToUpper().Contains(q));
        }

        private void StartSearchWait()
        {
         
            // The default view is the one the bindings show, so rows are hidden without removing
            // them from SelectedReps.
            CollectionViewSource.GetDefaultView(SelectedReps).Filter = Filter;
        }

        public async void SelectContacts(Func<Task<IEnumerable<ClientManagementModule.Shared.Models.Contacts.Representitive>>> selectedRepsFunction, Func<int, Task> addRepAction, Func<int, Task> removeRepAction)
        {
            SelectedRepsFunction = selectedRepsFunction;
            AddRepAction = addRepAction;
            RemoveRepAction = removeRepAction;
            // The caller regains control at this await, before SelectedReps is set.
            await LoadSelectedRepsAsync();
        }

        private async Task LoadSelectedRepsAsync()
        {
            var data = await SelectedRepsFunction.Invoke();
            // A new collection replaces the old one, so a filter installed on the previous view
            // does not carry over until SearchString changes again.
            SelectedReps = new ObservableCollection<RepresentitiveItemViewModel>
                (
                data.Select
                (
                        (v) => new RepresentitiveItemViewModel(v)
                )
                );

            EnableCollectionSynchronization(SelectedReps);
        }

        // Lets WPF bindings read SelectedReps while the add and remove callbacks change it from
        // worker threads. Kept apart so the list loads (e.g. under test) where WPF cannot be loaded.
        protected virtual void EnableCollectionSynchronization(ObservableCollection<RepresentitiveItemViewModel> list)
        {
            BindingOperations.EnableCollectionSynchronization(list, new Object());
        }

        private RepresentitiveItemViewModel GetRepresentitiveFromContactId(int contactId)
        {
            // Matching is by contact id, so unsaved entries with Id -1 are found too, and the
            // first match is returned.
            var q = SelectedReps.Where((rep) => rep.Data.ContactId == contactId);

            if (q.Count() < 1)
            {
                return null;
            }

            return q.First();
        }

        private async Task<IEnumerable<ClientManagementModule.Shared.Models.Contacts.Contact>> GetSelectedContacts()
        {
            // Includes unsaved additions, so the picker sees the current local selection.
            var q = SelectedReps.Select((rep) => rep.Data.ContactId);
            return await ContactService.ReturnContactsByIds(q);
        }

        protected void SetupCommands()
        {
            SetupCommand(() => SelectContactsCommand, SelectContactsCommandExecute);
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            // Save is enabled only while HasChanges reports a non-empty log.
            SetupCommand(() => SaveCommand, SaveCommandExecute, () => HasChanges());
        }

        public RelayCommand SelectContactsCommand { get; set; }

        public RelayCommand SaveCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        private async void SaveCommandExecute()
        {
            await SaveChanges();
        }

        private void SelectContactsCommandExecute()
        {
            // Runs on a thread-pool task, and a contact already listed is ignored, so adding it
            // twice gives one entry and one log record.
            Func<int, Task> addRepFunction = (id) => Task.Factory.StartNew(() =>
            {

                if (GetRepresentitiveFromContactId(id) != null)
                {
                    return;
                }

                // Id -1 marks an unsaved record, and removal relies on that to cancel the pending
                // addition instead of logging a delete.
                Representitive new_rep = new Representitive { Id = -1, ContactId = id, CompanyId = this.CompanyId, Active = true };
                var new_rep_item = new RepresentitiveItemViewModel(new_rep);
                Representitives_Changes.Add(new ChangeLogItem { id = -1, change = ChangeLogItem.Change_Type.Added_Value, owner = new_rep_item });
                SelectedReps.Add(new_rep_item);
                // Wait blocks this worker task until the outer callback finishes, so the returned
                // task completes only after it.
                AddRepAction?.Invoke(id)?.Wait();
            }
            );

            Func<int, Task> removeRepFunction = (id) => Task.Factory.StartNew(() =>
            {

                RepresentitiveItemViewModel rep = GetRepresentitiveFromContactId(id);

                if (rep != null)
                {
                    SelectedReps.Remove(rep);
                    RemoveRepAction?.Invoke(id)?.Wait();

                    // Example: contact 7 is added, then removed before saving; its Added_Value
                    // entry is dropped, the log becomes empty and nothing is sent.
                    if (rep.Data.Id == -1)
                    {
                        var matchingChanges = Representitives_Changes.Where((val) => val.change == ChangeLogItem.Change_Type.Added_Value
                                                                            && ((RepresentitiveItemViewModel) val.owner).Data.ContactId == id).ToList();

                        foreach(var matchingChange in matchingChanges)
                        {
                            Representitives_Changes.Remove(matchingChange);
                        }

                        return;
                    }

                    // Stored representatives log a delete by database id, and SaveChanges needs
                    // nothing else for it.
                    Representitives_Changes.Add(new ChangeLogItem { id = rep.Data.Id, change = ChangeLogItem.Change_Type.Deleted_Value });
                }
            }
            );

            // GetSelectedContacts is passed as a function, so the picker can query the current
            // selection whenever it needs it.
            ShowContactSelection(GetSelectedContacts, addRepFunction, removeRepFunction);
        }

        // Kept apart so the command runs (e.g. under test) where the window types cannot be loaded.
        protected virtual void ShowContactSelection(Func<Task<IEnumerable<Contact>>> selectedContacts, Func<int, Task> addContact, Func<int, Task> removeContact)
        {
            ContactSelectionWindow contactWindow = new ContactSelectionWindow();
            contactWindow.SelectContacts(selectedContacts, addContact, removeContact, null, null);
            contactWindow.ShowDialog();
        }

        private async void CloseCommandExecute()
        {
            await base.ViewClosing();
        }

        protected override bool HasChanges()
        {
            return (Representitives_Changes.Count() > 0);
        }

        protected override async Task<bool> SaveChanges()
        {
            // When SelectedReps is null the log is kept and nothing is sent, yet true is still
            // returned.
            if (SelectedReps != null)
            {
                foreach(var change in Representitives_Changes)
                {
                    if (change.change == ChangeLogItem.Change_Type.Added_Value)
                    {
                        // The item's Data is sent as it is, still carrying Id -1.
                        Representitive r = ((RepresentitiveItemViewModel)change.owner).Data;
                        await RepresentitvesService.SaveChanges(r);
                    }

                    if (change.change == ChangeLogItem.Change_Type.Deleted_Value)
                    {
                        await RepresentitvesService.DeleteRepresentitive(change.id);
                    }
                }

                // The log is cleared only after every awaited call returns; an exception leaves
                // all entries, including those already sent.
                Representitives_Changes.Clear();
            }

            return true;
        }

        protected override async Task UndoChanges()
        {
            // Completes without touching the log or SelectedReps.
            await Task.Run(() => { });
        }
    }
}
