/*
 * Drives a two-list contact picker: a paged list of available contacts and a list of contacts
 * already chosen for some owner. The owner passes callbacks to SelectContacts that read the chosen
 * contacts, add or remove one by Id, and optionally page through available contacts or open an
 * editor. Without a page callback, the view model pages through the contact service instead. Add
 * and remove go through the callbacks and then reread the chosen list, so the owner's data stays
 * the single source. PageNumber, PageSize and HasMorePages hold the paging state shared by the
 * commands and both loading paths.
 */
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.ViewModels.ItemViewModels;
using ClientManagementModule.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LorvaTec.Shared.Data;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class ContactSelectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised by CloseCommand so the hosting view can close itself.
        /// </summary>
        public event EventHandler CloseView;

        private IContactService contactService;
        /// <summary>
        /// These callbacks stay null until SelectContacts stores them, so the add and remove
        /// commands and LoadSelectedContactsAsync depend on it having run first.
        /// </summary>
        private Func<Task<IEnumerable<Contact>>> SelectedContactsFunction;
        private Func<int, Task> AddContactAction;
        private Func<int, Task> RemoveContactAction;
        /// <summary>
        /// When set, it replaces the service-backed paging. It receives page number then page size,
        /// and a full page of results is taken to mean more pages may follow.
        /// </summary>
        private Func<int, int, Task<IEnumerable<Contact>>> LoadContactsFunction;
        /// <summary>
        /// Optional replacement for opening the contact window in ManageContactsCommandExecute.
        /// </summary>
        private Action EditAction;

        public ContactSelectionViewModel(IContactService contactService)
        {
            this.contactService = contactService;
            // Paging starts at page 1 with eight contacts per page; IsFirstPage compares against
            // 1, so pages are one-based.
            PageNumber = 1;
            PageSize = 8;

            SetupCommands();
        }

        public RelayCommand ManageContactsCommand { get; set; }
        private async void ManageContactsCommandExecute()
        {
            if (EditAction != null)
            {
                EditAction();
            }
            else
            {
                ContactWindow contactWindow = new ContactWindow();
                contactWindow.ShowDialog();
            }

            // ShowDialog returns only once the window closes, so this reload of the current page
            // picks up contacts changed or deleted in the editor.
            await LoadContactsAsync();
        }

        public RelayCommand PreviousCommand { get; set; }
        private async void PreviousCommandExecute()
        {
            // Does nothing on page 1, so this command never takes PageNumber below 1.
            if (!IsFirstPage)
            {
                PageNumber--;
                await LoadContactsAsync();
            }
        }

        public RelayCommand NextCommand { get; set; }
        private async void NextCommandExecute()
        {
            // HasMorePages is set by ReturnData, or from the page size when a custom load function
            // is used.
            if (HasMorePages)
            {
                PageNumber++;
                await LoadContactsAsync();
            }
        }

        public RelayCommand AddContactCommand { get; set; }
        private async void AddContactCommandExecute()
        {
            // Skips when nothing is selected or a contact with the same Id is already chosen;
            // SelectedContacts must already have been loaded through SelectContacts.
            if (SelectedItem != null && !SelectedContacts.Where(v => v.Data.Id == SelectedItem.Data.Id).Any())
            {
                await AddContactAction?.Invoke(SelectedItem.Data.Id);
                // The chosen list is reread from the owner's callback rather than updated locally,
                // so it shows whatever the add actually did.
                await LoadSelectedContactsAsync();
            }
        }

        public RelayCommand RemoveContactCommand { get; set; }
        private async void RemoveContactCommandExecute()
        {
            if (SelectedContactsItem != null)
            {
                await RemoveContactAction?.Invoke(SelectedContactsItem.Data.Id);
                await LoadSelectedContactsAsync();
            }
        }

        /// <summary>
        /// Stores the page callback, where null means service paging, and reloads the current page
        /// with it.
        /// </summary>
        private async void SetLoadContactsFunction(Func<int, int, Task<IEnumerable<Contact>>> loadContactsFunction)
        {
            LoadContactsFunction = loadContactsFunction;
            await LoadContactsAsync();
        }

        private async Task LoadContactsAsync()
        {
            IEnumerable<Contact> contacts;
            if (LoadContactsFunction != null)
            {
                // ToList takes one snapshot, so the count and the item view models read the same
                // results. With PageSize 8, a page of 8 contacts sets HasMorePages true. If
                // nothing follows, the next page comes back empty and sets it false. A page of 5
                // sets it false at once.
                contacts = (await LoadContactsFunction(PageNumber, PageSize)).ToList();
                HasMorePages = contacts.Count() >= PageSize;
            }
            else
                contacts = await ReturnData();

            // The collection is replaced rather than edited, so bindings see one Contacts change
            // per load.
            Contacts = new ObservableCollection<ContactItemViewModel>(contacts.Select(v => new ContactItemViewModel(v)));
        }

        private async Task LoadSelectedContactsAsync()
        {
            IEnumerable<Contact> selectedContacts = await SelectedContactsFunction();
            SelectedContacts = new ObservableCollection<ContactItemViewModel>(selectedContacts.Select(v => new ContactItemViewModel(v)));
        }

        private int _PageNumber;
        public int PageNumber
        {
            get { return _PageNumber; }
            // Only IsFirstPage is announced here; PageNumber raises no change notification of its
            // own.
            set
            {
                _PageNumber = value;
                RaisePropertyChanged(() => IsFirstPage);
            }
        }

        public int PageSize { get; set; }

        public bool IsFirstPage
        {
            get
            {
                return PageNumber == 1;
            }
        }

        private bool _HasMorePages;
        public bool HasMorePages
        {
            get
            {
                return _HasMorePages;
            }
            set
            {
                _HasMorePages = value;
                RaisePropertyChanged(() => HasMorePages);
            }
        }

        private ObservableCollection<ContactItemViewModel> _SelectedContacts;
        public ObservableCollection<ContactItemViewModel> SelectedContacts
        {
            get { return _SelectedContacts; }
            set
            {
                _SelectedContacts = value;
                RaisePropertyChanged(() => SelectedContacts);
            }
        }

        private ContactItemViewModel _SelectedContactsItem;
        public ContactItemViewModel SelectedContactsItem
        {
            get { return _SelectedContactsItem; }
            set
            {
                _SelectedContactsItem = value;
                RaisePropertyChanged(() => SelectedContactsItem);
            }
        }

        private ObservableCollection<ContactItemViewModel> _Contacts;
        public ObservableCollection<ContactItemViewModel> Contacts
        {
            get { return _Contacts; }
            set
            {
                _Contacts = value;
                RaisePropertyChanged(() => Contacts);
            }
        }

        private ContactItemViewModel _SelectedItem;
        public ContactItemViewModel SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// The owner calls this before using the picker. It stores the callbacks, loads the chosen
        /// list, then starts loading the first page of available contacts. SetLoadContactsFunction
        /// is not awaited, so EditAction is stored while that page may still be loading. Passing no
        /// page callback switches back to service paging.
        /// </summary>
        public async void SelectContacts(Func<Task<IEnumerable<Contact>>> selectedContactsFunction,
                                         Func<int, Task> addContactAction,
                                         Func<int, Task> removeContactAction,
                                         Func<int, int, Task<IEnumerable<Contact>>> loadedContactsFunction = null,
                                         Action editAction = null)
        {
            SelectedContactsFunction = selectedContactsFunction;
            AddContactAction = addContactAction;
            RemoveContactAction = removeContactAction;

            await LoadSelectedContactsAsync();
            SetLoadContactsFunction(loadedContactsFunction);
            EditAction = editAction;
        }

        protected void SetupCommands()
        {
            SetupCommand(() => ManageContactsCommand, ManageContactsCommandExecute);
            SetupCommand(() => PreviousCommand, PreviousCommandExecute);
            SetupCommand(() => NextCommand, NextCommandExecute);
            SetupCommand(() => AddContactCommand, AddContactCommandExecute);
            SetupCommand(() => RemoveContactCommand, RemoveContactCommandExecute);
            SetupCommand(() => CloseCommand, CloseCommandExecute);
        }

        /// <summary>
        /// In service paging, the service's MoreResults flag decides HasMorePages.
        /// </summary>
        protected async Task<IEnumerable<Contact>> ReturnData()
        {
            PagedData<Contact> results = await contactService.ReturnPagedContacts(PageNumber, PageSize);
            HasMorePages = results.MoreResults;
            return results.Results;
        }

        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// Has no effect when nothing has subscribed to CloseView.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseView != null)
                CloseView(this, new EventArgs());
        }
    }
}
