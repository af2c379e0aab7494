using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Interfaces.Resources;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.Shared.Models.Resources;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.ViewModels.ItemViewModels;
using ClientManagementModule.Views;
using FecpakG2DataSync.Helpers.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LorvaTec.Shared.Validation;
using RalreTra.ViewModels;
using System.Linq.Expressions;

namespace ClientManagementModule.ViewModels
{
    /// <summary>
    /// Edits a client's properties and the contacts linked to the selected property, and saves
    /// both.
    /// </summary>
    public class PropertyViewModel : ViewModelBaseExtended<Property, PropertyExtensionItemViewModel, ValidatePropertyExtension>
    {
        #region "Injections"
        [Inject]
        private IPropertyService PropertyExtensionService;

        [Inject]
        private ICountryService CountryService;

        [Inject]
        private IPropertyContactService PropertyContactService;

        [Inject]
        private IContactService ContactService;
        #endregion

        public PropertyViewModel()
        {
            this.RemovedPropertyContactIds = new List<int>();
            LoadLookupsAsync();
        }

        #region "Lookups"
        /// <summary>
        /// async void: a failing country load is not reported to any caller, and Countries stays
        /// null until it finishes.
        /// </summary>
        private async void LoadLookupsAsync()
        {
            Countries = await this.CountryService.ReturnCountries();
        }
        #endregion

        #region "Client Contact"
        private PropertyExtensionItemViewModel contactsLoadItem;
        private async void LoadPropertyContacts(PropertyExtensionItemViewModel itemVM)
        {
            this.contactsLoadItem = itemVM;
            if (itemVM == null)
            {
                this.PropertyContacts = null;
                return;
            }

            // Contacts are reloaded for each selection change; a load that finishes after a later
            // selection is discarded.
            var data = await this.PropertyContactService.ReturnPropertyContacts(itemVM.Data.Id);
            if (this.contactsLoadItem != itemVM)
            {
                return;
            }
            this.PropertyContacts = new ObservableCollection<PropertyContactItemViewModel>(data.Select(v => new PropertyContactItemViewModel(v)));

            // Load the Client Data
            foreach (var item in this.PropertyContacts)
            {
                // Client data is loaded one contact at a time, after PropertyContacts is already
                // set, so the list can show before every entry has its data.
                await item.LoadClientDataAsync();
            }
        }

        private async Task<IEnumerable<Contact>> ReturnSelectedContacts()
        {
            return this.PropertyContacts.Select(v => v.ContactData);
        }
        #endregion

        #region "Property Contact"
        private async Task AddPropertyContact(int contactId)
        {
            var propertycontact = new PropertyContact()
            {
                ContactId = contactId,
                Id = -1,
                PropertyId = this.SelectedItem.Data.Id
            };
            var newItem = new PropertyContactItemViewModel(propertycontact);

            // Load the Client Data
            await newItem.LoadClientDataAsync();
            this.PropertyContacts.Add(newItem);
        }

        private List<int> RemovedPropertyContactIds;
        private async Task RemovePropertyContact(int contactId)
        {
            var items = this.PropertyContacts.Where(v => v.Data.ContactId == contactId);
            if (items.Any())
            {
                var item = items.First();
                // Only links that already exist in storage (Id above 0) are recorded for deletion;
                // unsaved links are simply dropped from the list.
                if(item.Data.Id > 0)
                {
                    RemovedPropertyContactIds.Add(item.Data.Id);
                }
                this.PropertyContacts.Remove(item);
            }
        }
        #endregion

        /// <summary>
        /// Waits for the data load before giving each item its selection callback, so items loaded
        /// later by other paths get no callback from here.
        /// </summary>
        public async void LoadPropertiesForClient(int clientId)
        {
            this.clientId = clientId;

            await LoadDataAsync();

            // Setup the Selection change
            foreach (var item in this.DataList)
            {
                item.SelectionChange = (itemViewModel) => 
                {
                    this.SelectedItem = itemViewModel;
                };
            }
        }

        #region "Selection"
        protected override void ItemSelectedAsync(PropertyExtensionItemViewModel itemVM)
        {
            LoadPropertyContacts(itemVM);
        }
        #endregion

        #region "Commands"
        public RelayCommand SelectContactsCommand { get; set; }
        private void SelectContactsCommandExecute()
        {
            var window = new ContactSelectionWindow();
            // Passes the current links and the add and remove handlers to the contact window;
            // changes go into PropertyContacts only until they are saved.
            window.SelectContacts(this.ReturnSelectedContacts, this.AddPropertyContact, this.RemovePropertyContact, null, null);

            window.ShowDialog();
        }

        protected override void SetupCommands()
        {
            this.SetupCommand(() => this.SelectContactsCommand, SelectContactsCommandExecute);
        }
        #endregion

        #region "Abstract Methods"
        /// <summary>
        ///     This method will determine how your item gets saved.
        /// </summary>
        /// <param name="data">
        ///     The item to save
        /// </param>
        protected async override Task<Property> DoSaveItem(Property data)
        {
            var result = await this.PropertyExtensionService.SaveChanges(data);
            // The property is saved first so its saved Id can be stamped on each changed link
            // before the link is saved.
            var changes = this.PropertyContacts.Where((v) => v.HasChanges);
            foreach (var item in changes)
            {
                item.Data.PropertyId = result.Id;
                var propData = await PropertyContactService.SaveChanges(item.Data);
                // Replaces each link's data with what the service returned, such as the stored Id
                // of a new link.
                item.UpdateData(propData);
            }
            return result;
        }

        /// <summary>
        ///     This method will return the data items that will be loaded
        ///     in the DataList.
        /// </summary>
        protected override async Task<IEnumerable<Property>> ReturnData()
        {
            return await this.PropertyExtensionService.ReturnClientPropertyExtensions(this.clientId);
        }

        private int clientId;

        protected override Property ReturnNewData()
        {
            var data = new Property();
            // With an empty DataList, Id keeps its default.
            data.ClientId = this.clientId;
            if(this.DataList.Any())
            {
                // New properties get unsaved Ids below every current one and never above -1; with
                // Ids 5, -1 and -2 the new Id is -3, and with only 4 and 7 it is -1.
                var id = this.DataList.Min(v => v.Data.Id) - 1;
                id = Math.Min(id, -1);
                data.Id = id;
                data.ClientId = this.clientId;
            }
            return data;
        }
        #endregion

        #region "Validation"
        protected override bool OtherHasChanges()
        {
            // Check to see if the Property is new
            var newClient = this.SelectedItem != null && this.SelectedItem.Data.Id <= 0;
            // Any pending link deletion counts as a change even if nothing else changed.
            var deletedEntities = this.RemovedPropertyContactIds.Any();

            // Check if PropertyContacts has changes or has new additions
            var connects = this.PropertyContacts != null && this.PropertyContacts.Any(v => v.HasChanges || v.Data.Id <= 0);
            return newClient || deletedEntities || connects;
        }

        protected override bool OtherValidation()
        {
            bool hasErrors = false;


            var primaryPropertyData = new List<PropertyExtensionItemViewModel>();

            // Check if all the PropertyExtensions Validate
            foreach (var item in this.DataList)
            {
                // Check if the item is the primary Property
                if (item.Data.IsPrimary)
                {
                    primaryPropertyData.Add(item);
                }

                // Old errors are cleared before revalidating, so only the errors from this pass
                // remain.
                item.Data.ClearErrors();
                item.RefreshData();


                // Check if all the values in the datalist is validated. 
                // If all items arent valid. This failes.
                if (!new ValidatePropertyExtension(item.Data).Validate())
                {
                    item.RefreshData();
                    hasErrors = true;
                }
            }

            // The Country is valid if 
            // 1. The Country has not been selected
            // 2. The Country has been selected and is valid
            if (this.SelectedItem != null && this.SelectedItem.Data.CountryId != default(int) && !Countries.Any(v => v.Id == this.SelectedItem.Data.CountryId))
            {
                this.SelectedItem.Data.AddError(() => this.SelectedItem.Data.CountryId, "A valid country must be selected");
                this.SelectedItem.RefreshData();
                hasErrors = true;
            }

            var primaryPropertyContactData = new List<PropertyContactItemViewModel>();

            // Check if all the PropertyContacts Validate
            foreach (var item in this.PropertyContacts)
            {
                item.Data.ClearErrors();
                item.RefreshData();

                // Check if the item is the primary Property Contact
                if (item.Data.IsPrimary)
                {
                    primaryPropertyContactData.Add(item);
                }

                // Check if all the values in the datalist is validated. 
                // If all items arent valid. This failes.
                if (!new ValidatePropertyContact(item.Data).Validate())
                {
                    item.RefreshData();
                    hasErrors = true;
                }
            }

            // Check if theres more than one primary property contact
            // This failes if 
            // 1. More than one PropertyContact has been marked the primary contact
            if (primaryPropertyContactData.Count > 1)
            {
                hasErrors = true;
                foreach (var item in primaryPropertyContactData)
                {
                    item.Data.AddError(() => item.Data.IsPrimary, "Only one Contact can be marked as Primary Contact for the Property");
                    item.RefreshData();
                }
            }

            // Check if theres more than one primary location
            // This failes if 
            // 1. More than one PropertyExtension has been marked the primary location
            if (primaryPropertyData.Count > 1)
            {
                hasErrors = true;
                foreach (var item in primaryPropertyData)
                {
                    item.Data.AddError(() => item.Data.IsPrimary, "Only one Property can be marked as Primary Property for the Client");
                    item.RefreshData();
                }
            }

            return !hasErrors;
        }

        protected override void ResetOthers()
        {
            // Links with HasChanges are undone, pending removals are dropped and the links are
            // reloaded for the selected property.
            var changes = this.PropertyContacts.Where((v) => v.HasChanges);
            foreach (var item in changes)
            {
                item.UndoChanges();
            }
            this.RemovedPropertyContactIds.Clear();
            LoadPropertyContacts(this.SelectedItem);
        }
        #endregion

        #region "Properties - Lookup"
        private IEnumerable<Country> _Countries;

        public IEnumerable<Country> Countries
        {
            get { return this._Countries; }
            set
            {
                this._Countries = value;
                this.RaisePropertyChanged("Countries");
            }
        }
        #endregion

        #region "Properties - Client Contacts"
        private ObservableCollection<PropertyContactItemViewModel> _PropertyContacts;

        public ObservableCollection<PropertyContactItemViewModel> PropertyContacts
        {
            get { return this._PropertyContacts; }
            set
            {
                this._PropertyContacts = value;
                this.RaisePropertyChanged("PropertyContacts");
            }
        }
#endregion
    }
}
