/*
 * Backs a WPF client editing screen: it loads a client account, its contacts, its subscriptions
 * and the clients that share them, and it keeps a grouped list of company representatives that
 * dialog windows can edit. The constructor starts the lookup and representative loads without
 * awaiting them. Selecting a client fills the contacts list and then the subscriptions list. The
 * representative callbacks run on thread-pool tasks and change Representitives only under
 * representitivesLock. Added or removed representatives are logged in Representitives_Changes, and
 * that log, the base class state and the tree builder all feed HasChanges.
 */
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Interfaces.Companies;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Interfaces.Resources;
using ClientManagementModule.Interfaces.Staff;
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Companies;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.Shared.Models.Resources;
using ClientManagementModule.Shared.Models.Staff;
using ClientManagementModule.Shared.Models.Subscriptions;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.ViewModels.ItemViewModels;
using ClientManagementModule.ViewModels.ItemViewModels.Changes;
using ClientManagementModule.Views;
using FecpakG2DataSync.Helpers.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using RalreTra.Controls;
using RalreTra.MessageBoxControl.ViewModels;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
	public class ClientViewModel : ViewModelBaseExtended<Account,
		ClientExtensionItemViewModel, ValidateClientExtension>
	{
		#region Injected

		[Inject]
		private IClientExtensionService clientExtensionService;

		[Inject]
		private ICountryService countryService;

		[Inject]
		private IStaffService staffService;

		[Inject]
		private IContactService contactService;

		[Inject]
		private IPropertyService propertyService;
		
		[Inject]
		private IPropertyContactService propertyContactService;

		[Inject]
		private ICompanyService companyService;

		[Inject]
		private IRepresentitvesService representitvesService;

		[Inject]
		private ISubscriptionTypeService subTypeService;

		[Inject]
		private ISubscriptionService subscriptionService;

		[Inject]
		private IClientSubscriptionService clientSubscriptionService;

		#endregion Injected

		#region Constructor

		public ClientViewModel()
			: base()
		{
			// Grouping is attached to the default view of this particular collection instance, so
			// a collection assigned later through the setter gets a new default view without the
			// ContactGroupComplete grouping.
			ClientContacts = new ObservableCollection<ClientContactItemViewModel>();
			Subscriptions = new ObservableCollection<ClientSubscriptionItemViewModel>();
			SharedClients = new ObservableCollection<Contact>();
			var collectionView = (CollectionView)CollectionViewSource.GetDefaultView(ClientContacts);
			var groupDescription = new PropertyGroupDescription("ContactGroupComplete");
			collectionView.GroupDescriptions.Add(groupDescription);
			Representitives = new ObservableCollection<RepresentitiveItemViewModel>();
			// Lets WPF bindings read Representitives while the Task.Run callbacks in Edit_Click
			// and RepresentitiveSelectionDialog add or remove entries on other threads, provided
			// they hold representitivesLock.
			BindingOperations.EnableCollectionSynchronization(Representitives, representitivesLock);
			var collectionviewRep = (CollectionView)CollectionViewSource.GetDefaultView(Representitives);
			groupDescription = new PropertyGroupDescription("Company.Name");
			collectionviewRep.GroupDescriptions.Add(groupDescription);
			// Both loaders are async void and are not awaited, so Countries, ClientManagers and
			// Representitives fill in after the constructor has returned.
			LoadLookupsAsync();
			TreeBuilder = new TreeViewCompaniesBuilder();
			// The builder's confirmation prompts go through this class's OK/Cancel message box.
			TreeBuilder.MessageBox = MessageBox;
			LoadDataInBackground();
		}

		#endregion Constructor

		#region Properties

		private ObservableCollection<RepresentitiveItemViewModel> _Representitives;

		public TreeViewCompaniesBuilder TreeBuilder { get; private set; }

		/// <summary>
		/// Each added or removed representative contact is appended here, and HasCompaniesChanges
		/// reports unsaved changes whenever the list is not empty.
		/// </summary>
		List<ChangeLogItem> Representitives_Changes = new List<ChangeLogItem>();

		private readonly object representitivesLock = new object();

		public ObservableCollection<RepresentitiveItemViewModel> Representitives
		{
			get { return _Representitives; }
			set
			{
				if (value != _Representitives)
				{
					_Representitives = value;
					this.RaisePropertyChanged("Representitives");
				}
			}
		}

		private IEnumerable<Country> _Countries;

		public IEnumerable<Country> Countries
		{
			get { return _Countries; }
			set
			{
				_Countries = value;
				RaisePropertyChanged("Countries");
			}
		}

		private IEnumerable<StaffLookup> _ClientManagers;

		public IEnumerable<StaffLookup> ClientManagers
		{
			get { return _ClientManagers; }
			set
			{
				_ClientManagers = value;
				RaisePropertyChanged("ClientManagers");
			}
		}

		private ObservableCollection<ClientContactItemViewModel> _ClientContacts;

		public ObservableCollection<ClientContactItemViewModel> ClientContacts
		{
			get
			{
				return _ClientContacts;
			}
			set
			{
				_ClientContacts = value;
				RaisePropertyChanged("ClientContacts");
			}
		}

		private ObservableCollection<ClientSubscriptionItemViewModel> _Subscriptions;

		public ObservableCollection<ClientSubscriptionItemViewModel> Subscriptions
		{
			get { return _Subscriptions; }
			set
			{
				if (value != _Subscriptions)
				{
					_Subscriptions = value;
					this.RaisePropertyChanged("Subscriptions");
				}
			}
		}

		private ObservableCollection<Contact> _SharedClients;

		public ObservableCollection<Contact> SharedClients
		{
			get { return _SharedClients; }
			set
			{
				if (value != _SharedClients)
				{
					_SharedClients = value;
					this.RaisePropertyChanged("SharedClients");
				}
			}
		}

		#region Command Properties

		public RelayCommandGeneric<ClientContactItemViewModel> ClientContactsCommand { get; set; }

		/// <summary>
		/// The client's own row, flagged IsClientPrimary, opens primary contact selection, and any
		/// property contact row opens the properties window. A null item does nothing.
		/// </summary>
		private void ClientContactsCommandExecute(ClientContactItemViewModel itemViewModel)
		{
			if (itemViewModel != null)
			{
				if (itemViewModel.IsClientPrimary)
				{
					PrimaryContactCommandExecute();
				}
				else
				{
					EditPropertiesCommandExecuteAsync();
				}
			}
		}

		public RelayCommandGeneric<RepresentitiveItemViewModel> RepresentitivesEditCommand { get; set; }

		private void RepresentitivesEditCommandExecute(RepresentitiveItemViewModel itemViewModel)
		{
			Edit_Click(itemViewModel.Company.Id);
		}

		public RelayCommand IssueLogsCommand { get; set; }

		private void IssueLogsCommandExecute()
		{
		}

		public RelayCommand ViewSubscriptionCommand { get; set; }

		private void ViewSubscriptionCommandExecute()
		{
		}

		public RelayCommand AssignSubscriptionCommand { get; set; }

		private void AssignSubscriptionCommandExecute()
		{
		}

		public RelayCommand EditPropertiesCommand { get; set; }

		private async void EditPropertiesCommandExecuteAsync()
		{
			// Unsaved edits are offered for saving first, and the window opens only if that step
			// returns true.
			if (await HasChangesPromptSave())
			{
				// Ids of zero or below belong to records not yet saved (see ReturnNewData), which
				// have no server id to load properties for.
				if (SelectedItem.Data.Id <= 0)
				{
					await MessageBoxViewModel.DisplayMessage("Client record must be saved before editing properties");
				}
				else
				{
					PropertyWindow propertyWindow = new PropertyWindow();
					propertyWindow.LoadPropertiesForClient(SelectedItem.Data.Id);
					propertyWindow.ShowDialog();
					// ShowDialog blocks until the window closes, so the contacts list is rebuilt
					// only after the user has finished editing properties.
					await LoadClientContactsAsync();
				}
			}
		}

		public RelayCommand PrimaryContactCommand { get; set; }

		private void PrimaryContactCommandExecute()
		{
			ContactSelectionWindow window = new ContactSelectionWindow();
			// The callbacks supply the current primary contact as a list of zero or one items and
			// set or clear SelectedItem.PrimaryContactId. The two null arguments leave paging and
			// extra dialog hooks unused.
			window.SelectContacts(PrimaryContactData, AddPrimaryContact, RemovePrimaryContact, null, null);
			window.ShowDialog();
		}

		public RelayCommandGeneric<string> EmailCommand { get; set; }

		private void EmailCommandExecute(string email)
		{
			if (!string.IsNullOrWhiteSpace(email))
			{
				// Opens the shell's default mail handler for a mailto URI. Blank or whitespace
				// addresses are ignored.
				Process.Start(string.Format("mailto:{0}", email));
			}
		}

		public RelayCommand ClientErrorLogsCommand { get; set; }

		private void ClientErrorLogsCommandExecute()
		{
			LogViewerWindow window = new LogViewerWindow();
			// Only the client id is inserted here; the {0} and {1} placeholders for page number
			// and page size stay in the string unformatted.
			window.LoadLogs("/api/ErrorLog/ReturnClientErrorLogs/?clientid=" + SelectedItem.Data.Id + "&pageNumber={0}&pageSize={1}");
			window.Show();
		}

		public RelayCommand ClientMicroILogsCommand { get; set; }

		private void ClientMicroILogsCommandExecute()
		{
			LogViewerWindow window = new LogViewerWindow();
			window.LoadLogs("/api/ICD/ReturnClientMicroILogs/?clientid=" + SelectedItem.Data.Id + "&pageNumber={0}&pageSize={1}");
			window.Show();
		}

		public RelayCommand ClientSampleCaptureLogsCommand { get; set; }

		private void ClientSampleCaptureLogsCommandExecute()
		{
			LogViewerWindow window = new LogViewerWindow();
			window.LoadLogs("/api/Sample/ReturnClientSampleCaptureLogs/?clientid=" + SelectedItem.Data.Id + "&pageNumber={0}&pageSize={1}");
			window.Show();
		}

		#endregion Command Properties

		#region tree view methds

		/// <summary>
		/// Depth-first, pre-order search that returns the first node whose Data.ID equals id, or
		/// null if no node in the subtree matches.
		/// </summary>
		internal TreeViewItemViewModel SearchByID(TreeViewItemViewModel viewModel, int id)
		{
			if (viewModel.Data.ID == id)
			{
				return viewModel;
			}
			if (viewModel.Children != null)
			{
				foreach (TreeViewItemViewModel child in viewModel.Children)
				{
					TreeViewItemViewModel tvs = SearchByID(child, id);
					if (tvs != null)
					{
						return tvs;
					}
				}
			}
			return null;
		}

		internal TreeViewItem FindTestingDetailByID(int id)
		{
			// Searches each root in order and returns the Data of the first match.
			foreach (TreeViewItemViewModel root in TreeBuilder.Root)
			{
				TreeViewItemViewModel tvs = SearchByID(root, id);
				if (tvs != null)
				{
					return tvs.Data;
				}
			}
			return null;
		}

		internal void Close_Click(int id)
		{
			TreeViewItem tvi = FindTestingDetailByID(id);
			// The id must exist in the tree, because a null tvi is dereferenced here; only a
			// missing Close delegate is tolerated.
			tvi.Close?.Invoke();
		}

		internal void Add_Click(int id)
		{
			TreeViewItem tvi = FindTestingDetailByID(id);
			tvi.Add?.Invoke();
		}

		#endregion tree view methds

		#endregion Properties

		#region Methods

		internal void Edit_Click(int id)
		{
			RepresentitivesSelectionWindow window = new RepresentitivesSelectionWindow();

			// Arguments in order: the company's currently selected contacts, taken from the local
			// list; add and remove callbacks that run on the thread pool under
			// representitivesLock; a paging loader that reads from the service; and a hook that
			// opens the full representatives edit dialog.
			window.SelectContacts(() => SelectedContacts(id), contactId => Task.Run(() =>
			{
				lock (representitivesLock)
					AddContact(contactId, id);
			}), (int contactId) => Task.Run(() =>
			{
				lock (representitivesLock)
					RemoveContact(contactId, id);
			}), (int pageNumber, int pageSize) => LoadedContacts(id, pageNumber, pageSize), () =>
			{
				RepresentitiveSelectionDialog(id);
			});
			window.ShowDialog();
		}

		public async void LoadClient(int id)
		{
			// The contact service goes to the item view model along with the fetched account, and
			// the true flag is passed on to the base SelectItem.
			ClientExtensionItemViewModel selectedItem = new ClientExtensionItemViewModel(await clientExtensionService.ReturnClientExtension(id), contactService);
			SelectItem(selectedItem, true);
		}

		private void RepresentitiveSelectionDialog(int companyId)
		{
			RepresentitivesEditWindow selectContactsWindow = new RepresentitivesEditWindow();
			// The current items come from the service, not from the local Representitives list, so
			// entries added locally but not yet saved are not included.
			Func<Task<IEnumerable<Representitive>>> returnCurrentItems = () => Task.Run(() => representitvesService.ReturnRepresentitivesByCompany(companyId));
			Func<int, Task> addItem = contactId => Task.Run(() =>
			{
				lock (representitivesLock)
					if (!Representitives.Where(representitive => representitive.Data.ContactId == contactId).Any())
					{
						Representitives.Add(new RepresentitiveItemViewModel(new Representitive()
						{
							Id = -1,
							ContactId = contactId,
							CompanyId = companyId,
							Active = true,
						}));
					}
			});
			Func<int, Task> removedItem = contactId => Task.Run(() =>
			{
				lock (representitivesLock)
				{
					// Also matches on contact id alone, so the contact's entries under every
					// company are removed, not only those under companyId.
					var representitivesToRemove = Representitives.Where(representitive => representitive.Data.ContactId == contactId).ToList();
					if (representitivesToRemove.Any())
					{
						foreach (var rep in representitivesToRemove)
							Representitives.Remove(rep);
					}
				}
			});

			selectContactsWindow.SelectContacts(returnCurrentItems, addItem, removedItem);
			selectContactsWindow.LoadCompanyRepresentitives(companyId);
			selectContactsWindow.ShowDialog();
		}

		private async Task<IEnumerable<Contact>> LoadedContacts(int companyId, int pageNumber, int pageSize)
		{
			// Reads one page of the company's representatives and turns it into contacts through
			// their ContactIds.
			LorvaTec.Shared.Data.PagedData<Representitive> results = await representitvesService.ReturnPagedRepresentitives(companyId, pageNumber, pageSize);
			IEnumerable<int> contactIds = results.Results.Select(rep => rep.ContactId);
			return await contactService.ReturnContactsByIds(contactIds);
		}

		private async Task<IEnumerable<Contact>> SelectedContacts(int companyId)
		{
			// Placeholder entries, whose Data is null, are skipped, so a company with only a
			// placeholder produces an empty id list.
			IEnumerable<int> contacts = Representitives.Where(representitive => representitive.Data != null && companyId == representitive.Data.CompanyId).Select(representitive => representitive.Data.ContactId);
			return await contactService.ReturnContactsByIds(contacts);
		}

		private async void AddNullRepresentitiveForCompany()
		{
			// The companies are fetched before the lock is taken, so the await does not happen
			// while the lock is held.
			var companies = await companyService.ReturnCompanies();
			lock (representitivesLock)
			{
				foreach (var company in companies)
				{
					// This query is deferred and runs again on each use, so nullReps below also
					// sees a placeholder added on the previous line.
					var companyReps = Representitives.Where(rep => rep.Company != null && rep.Company.Id == company.Id);
					if (!companyReps.Any())
					{
						Representitives.Add(new RepresentitiveItemViewModel(null, company));
					}
					var nullReps = companyReps.Where(rep => rep.Data == null);
					// Keeps only the first null-data entry per company. With 3 placeholders, x
					// runs 2 then 1, removing elements 2 and 1 and keeping element 0. Removing
					// from the end keeps the lower indexes valid while the query is evaluated
					// again.
					if (nullReps.Count() > 1)
					{
						for (var x = nullReps.Count() - 1; x > 0; x--)
						{
							Representitives.Remove(nullReps.ElementAt(x));
						}
					}
				}
			}
		}

		private void AddContact(int contactId, int companyId)
		{
			// Does nothing if this contact is already a representative of this company, so
			// duplicates are never logged.
			if (Representitives.Where(rep => rep.Data != null && rep.Data.ContactId == contactId && rep.Data.CompanyId == companyId).Count() == 0)
			{
				var nullReps = Representitives.Where(rep => rep.Data == null && rep.Company.Id == companyId);

				Representitive representitive = new Representitive()
				{
					Id = -1,
					CompanyId = companyId,
					ContactId = contactId,
				};
				// An existing placeholder for the company is reused by giving it the new data and
				// reloading it in the background, so no empty row is left next to a real one. A
				// company with no placeholder gets a new row instead.
				if (!nullReps.Any())
				{
					Representitives.Add(new RepresentitiveItemViewModel(representitive));
				}
				else
				{
					var firstRep = nullReps.First();
					firstRep.UpdateData(representitive);
					firstRep.LoadDataInBackground();
				}
				// Evens out placeholders across all companies after the change: at least one row
				// per company, and no more than one null-data row.
				AddNullRepresentitiveForCompany();
				Representitives_Changes.Add(new ChangeLogItem()
				{
					change = ChangeLogItem.Change_Type.Added_Value,
					id = contactId,
					owner = null,
				});
			}
		}

		private void RemoveContact(int contactId, int companyId)
		{
			// Single requires exactly one entry with this contact and company; zero or several
			// matches throw before anything is logged or removed.
			RepresentitiveItemViewModel representitiveItem = Representitives.Where(representitive => representitive.Data != null && representitive.Data.ContactId == contactId && representitive.Data.CompanyId == companyId).Single();
			Representitives_Changes.Add(new ChangeLogItem()
			{
				change = ChangeLogItem.Change_Type.Deleted_Value,
				id = contactId,
				owner = null,
			});
			Representitives.Remove(representitiveItem);
			// If removing this row leaves the company with no entries, a placeholder row is added
			// back so the company's group still appears.
			AddNullRepresentitiveForCompany();
		}

		private async Task<bool> MessageBox(string message)
		{
			await MessageBoxViewModel.DisplayMessage(message, MessageButton.OkCancel);
			// Returns true only when the user chose OK; Cancel gives false.
			return MessageBoxViewModel.MessageBoxResult.Value == MessageResult.Ok;
		}

		private async void LoadLookupsAsync()
		{
			// The countries are loaded first, then the staff list; ClientManagers stays unset
			// until both awaits complete.
			Countries = await countryService.ReturnCountries();
			List<StaffLookup> ClientManagersLookup = new List<StaffLookup>(await staffService.ReturnClientManagerStaff());
			// An empty StaffLookup is put ahead of the service's staff, so the first entry in the
			// list is blank.
			ClientManagersLookup.Insert(0, new StaffLookup());
			ClientManagers = ClientManagersLookup;
		}

		private async Task AddPrimaryContact(int contactId)
		{
			// because command is only called after save  if the user had a previous unsaved contact
			//the command would be overwritten by the users current edit thus setting the selected item to null
			// this is a cheaper way of removinfg the need to refactor savaing but will also need properties in the selected client to be refreshed
			if (SelectedItem != null)
			{
				// Sets the chosen contact as the selected client's primary contact.
				SelectedItem.PrimaryContactId = contactId;
			}
		}

		private async Task RemovePrimaryContact(int contactId)
		{
			// if user didnt have a contact associated with the client the primary contact command could nuillReferenceExceotion
			//which normally occurs during the save process is the selected contact doesnt exit
			if (SelectedItem != null)
			{
				// Clearing sets the id to 0, whatever contactId was passed in.
				SelectedItem.PrimaryContactId = 0;
			}
		}

		private async Task<IEnumerable<Contact>> PrimaryContactData()
		{
			List<Contact> clientContact = new List<Contact>();
			// Returns an empty list when no client is selected or the client has no contact data,
			// otherwise a one-item list.
			if (SelectedItem != null && SelectedItem.ContactData != null)
				clientContact.Add(SelectedItem.ContactData);
			return clientContact;
		}

		#region Load data from server

		private async Task LoadClientSubscriptionAsync()
		{
			// Both lists are cleared before any await, so the screen shows them empty while the
			// data loads.
			Subscriptions.Clear();
			SharedClients.Clear();

			IEnumerable<ClientSubscription> clientSubscriptions = await clientSubscriptionService.ReturnClientSubscriptions(SelectedItem.Data.Id);
			IEnumerable<SubscriptionType> types = await subTypeService.ReturnSubscriptionTypes();
			foreach (ClientSubscription clientSubscription in clientSubscriptions)
			{
				ClientSubscriptionItemViewModel item = new ClientSubscriptionItemViewModel(clientSubscription);
				Subscription subscription = await subscriptionService.ReturnSubscription(clientSubscription.SubscriptionId);
				// A missing DateTo means the date never ends. Otherwise the entry is current while
				// DateTo is at or after the current UTC time; for example, a DateTo one hour ago
				// is no longer current.
				bool clientSubscriptionCurrent = (item.Data.DateTo != null ? (item.Data.DateTo >= DateTime.UtcNow) : true);
				bool subscriptionCurrent = (subscription.DateTo != null ? (subscription.DateTo >= DateTime.UtcNow) : true);

				// Only for a client subscription and subscription that are both active and both
				// current: the other clients on the same subscription are collected as shared
				// clients.
				if (item.Active && subscription.Active && clientSubscriptionCurrent && subscriptionCurrent)
				{
					IEnumerable<ClientSubscription> subs = await clientSubscriptionService.ReturnClientSubscriptionsBySubscription(subscription.Id);
					foreach (ClientSubscription client in subs)
					{
						Account account = await clientExtensionService.ReturnClientExtension(client.ClientId);
						if (account != null)
						{
							Contact contact = await contactService.ReturnContact(account.ContactId);
							if (contact != null)
							{
								// Contacts are kept unique by Id, so a contact reached through
								// several subscriptions or accounts appears only once.
								if (SharedClients.Where(clientContact => contact.Id == clientContact.Id).Count() <= 0)
									SharedClients.Add(contact);
							}
						}
					}
				}
				// SingleOrDefault yields null when no type matches, which leaves Type unset; two
				// types with the same Id would throw.
				SubscriptionType type = types.Where(iType => iType.Id == subscription.SubscriptionTypeId).SingleOrDefault();
				if (type != null)
				{
					item.Type = type.Name;
				}

				// Every client subscription is listed, whether or not it is active or current; the
				// checks above only decide shared clients.
				Subscriptions.Add(item);
			}
		}

		private async Task LoadClientContactsAsync()
		{
			ClientContacts.Clear();
			//first tupple is always the client details
			ClientContacts.Add(new ClientContactItemViewModel(SelectedItem, true));
			// Ordering by !IsPrimary puts primary properties first, because false sorts before
			// true; properties with the same flag keep the service's order.
			IOrderedEnumerable<Property> properties = (await propertyService.ReturnClientPropertyExtensions(SelectedItem.Data.Id)).OrderBy(property => !property.IsPrimary);
			foreach (Property property in properties)
			{
				bool isPrimary = property.IsPrimary;

				IEnumerable<PropertyContact> propertyContacts = await propertyContactService.ReturnPropertyContacts(property.Id);
				foreach (PropertyContact propertyContact in propertyContacts)
				{
					PropertyContactItemViewModel propertyItemViewModel = new PropertyContactItemViewModel(propertyContact);
					// Each contact's client data is awaited one at a time, so rows are added in
					// property order and then in contact order.
					await propertyItemViewModel.LoadClientDataAsync();
					ClientContacts.Add(new ClientContactItemViewModel(propertyItemViewModel, property.PropertyName)
					{
						IsPropertyPrimary = isPrimary
					});
				}
			}
		}

		private async void LoadDataInBackground()
		{
			// Rebuilds the list from the server. Each company gets one placeholder row if it has
			// no representatives, otherwise one row per representative, and the rows are grouped
			// by company name.
			Representitives.Clear();
			IEnumerable<Company> companies = await companyService.ReturnCompanies();
			foreach (Company company in companies)
			{
				IEnumerable<Representitive> companyReps = await representitvesService.ReturnRepresentitivesByCompany(company.Id);
				if (!companyReps.Any())
				{
					RepresentitiveItemViewModel representitive = new RepresentitiveItemViewModel(null, company);
					Representitives.Add(representitive);
				}
				foreach (Representitive rep in companyReps)
				{
					RepresentitiveItemViewModel representitive = new RepresentitiveItemViewModel(rep, company);
					Representitives.Add(representitive);
				}
			}
		}

		#endregion Load data from server

		#endregion Methods

		#region Virtuals

		protected bool HasCompaniesChanges()
		{
			return Representitives_Changes.Count() != 0;
		}

		protected bool HasTreeChanges()
		{
			return TreeBuilder.HasChanges;
		}

		protected override bool HasChanges()
		{
			// A change in any one of the three sources counts as unsaved: base item edits, the
			// representative change log, or the company tree.
			if (base.HasChanges() || HasCompaniesChanges() || HasTreeChanges())
				return true;
			return false;
		}

		protected override async void ItemSelectedAsync(ClientExtensionItemViewModel itemVM)
		{
			// Contacts are loaded before subscriptions; both read SelectedItem.Data.Id, so a
			// selected item must be set.
			await LoadClientContactsAsync();
			await LoadClientSubscriptionAsync();
		}

		/// <summary>
		/// The window works on the clients it was given through LoadClient; a reload reads each
		/// saved one again from the service.
		/// </summary>
		protected override async Task<IEnumerable<Account>> ReturnData()
		{
			// Unsaved items, whose ids are zero or below, are left out, so a reload returns only
			// accounts that exist on the server.
			var ids = DataList.Select(v => v.Data.Id).Where(id => id > 0).ToList();
			return await Task.WhenAll(ids.Select(id => clientExtensionService.ReturnClientExtension(id)));
		}

		protected async override Task<Account> DoSaveItem(Account data)
		{
			return await clientExtensionService.SaveChanges(data);
		}

		protected override Account ReturnNewData()
		{
			Account account = new Account();
			if (DataList.Any())
			{
				// New unsaved items get ids below every existing id and never above -1. Ids 5 and
				// 12 give Math.Min(4, -1) = -1; ids -1 and 7 give -2. With an empty list the Id is
				// left at its default.
				int minValue = DataList.Min(v => v.Data.Id) - 1;
				minValue = Math.Min(minValue, -1);
				account.Id = minValue;
			}
			return account;
		}

		protected override void SetupCommands()
		{
			// Binds each command property to its handler; commands that take a value use
			// SetupCommandGeneric.
			SetupCommand(() => EditPropertiesCommand, EditPropertiesCommandExecuteAsync);
			SetupCommand(() => PrimaryContactCommand, PrimaryContactCommandExecute);
			SetupCommandGeneric(() => EmailCommand, EmailCommandExecute);
			SetupCommand(() => IssueLogsCommand, IssueLogsCommandExecute);
			SetupCommand(() => ViewSubscriptionCommand, ViewSubscriptionCommandExecute);
			SetupCommand(() => AssignSubscriptionCommand, AssignSubscriptionCommandExecute);
			SetupCommandGeneric(() => ClientContactsCommand, ClientContactsCommandExecute);
			SetupCommandGeneric(() => RepresentitivesEditCommand, RepresentitivesEditCommandExecute);
			SetupCommand(() => ClientErrorLogsCommand, ClientErrorLogsCommandExecute);
			SetupCommand(() => ClientMicroILogsCommand, ClientMicroILogsCommandExecute);
			SetupCommand(() => ClientSampleCaptureLogsCommand, ClientSampleCaptureLogsCommandExecute);
		}

		#endregion Virtuals
	}
}
