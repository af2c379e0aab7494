/*
 * Lets the user pick property names for a client. The client's properties load into DataList, and
 * the add and remove commands move items into and out of SelectedItems. ApplyCommand writes the
 * chosen names into the caller's OutputItems list and closes. OutputItems works both ways: names
 * on it preselect matching items, and the same list object is filled on apply.
 * LoadPropertiesForClient must run for DataList to hold the client's properties.
 */
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.ViewModels.ItemViewModels;
using FecpakG2DataSync.Helpers.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LorvaTec.Shared.Data;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class HostedPropertySelectionViewModel : ViewModelBaseExtended<Property, PropertyExtensionItemViewModel, ValidatePropertyExtension>
    {
        [Inject]
        private IPropertyService propertyExtensionService;

        [Inject]
        private IPropertyContactService propertyContactService;
        [Inject]
        private IContactService contactService;

        /// <summary>
        /// Client whose properties ReturnData fetches; set by LoadPropertiesForClient.
        /// </summary>
        private int clientId;

        public HostedPropertySelectionViewModel()
        {
            // OutputItems is still null here, so this only creates an empty SelectedItems for the
            // view to bind to.
            LoadSelectedItems();
            PageNumber = 1;
            PageSize = 8;
        }

        /// <summary>
        /// Set true only when ApplyCommand writes to OutputItems; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool Status { get; private set; }

        private List<string> _OutputItems;
        public List<string> OutputItems
        {
            get { return _OutputItems; }
            internal set
            {
                // Compared by reference: assigning the same list again does not rematch, so edits
                // made inside it are picked up only when another list is assigned or the
                // properties reload.
                if (value != _OutputItems)
                {
                    _OutputItems = value;
                    LoadSelectedItems();
                }
            }
        }

        private int _PageNumber;
        public int PageNumber
        {
            get { return _PageNumber; }
            // Only IsFirstPage is announced; PageNumber raises no change notification of its own.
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

        public RelayCommand PreviousCommand { get; set; }
        private async void PreviousCommandExecute()
        {
            // Does nothing on page 1, so this command never takes PageNumber below 1.
            if (!IsFirstPage)
            {
                PageNumber--;
                await LoadDataAsync();
            }
        }

        public RelayCommand NextCommand { get; set; }
        private async void NextCommandExecute()
        {
            if (HasMorePages)
            {
                PageNumber++;
                await LoadDataAsync();
            }
        }

        public RelayCommand ApplyCommand { get; set; }
        private void ApplyCommandExecute()
        {
            if (OutputItems != null)
            {
                Status = true;
                // The list is cleared in place rather than replaced, so a caller holding the same
                // reference sees the new names. Only PropertyName is written, in SelectedItems
                // order.
                OutputItems.Clear();

                foreach (PropertyExtensionItemViewModel result in SelectedItems)
                {
                    OutputItems.Add(result.Data.PropertyName);
                }
            }

            // Closes whether or not anything was written; without OutputItems, Status keeps its
            // previous value.
            CloseCommand.Execute();
        }

        public RelayCommand AddCommand { get; set; }
        private async void AddCommandExecute()
        {
            if (SelectedItem != null)
            {
                // An item counts as already chosen only when both its Id and its PropertyName
                // match.
                if (SelectedItems.Where(
                    item => item.Data.Id == SelectedItem.Data.Id &&
                            SelectedItem.Data.PropertyName == item.Data.PropertyName).Count() <= 0)
                {
                    // Adds the selected list item itself, whereas LoadSelectedItems builds new
                    // item view models from the data.
                    SelectedItems.Add(SelectedItem);
                }

                // The available list reloads after every add, including when the item was a
                // duplicate and nothing was added.
                await LoadDataAsync();
            }
        }

        public RelayCommand RemoveCommand { get; set; }
        private void RemoveCommandExecute()
        {
            if (SelectedSelectionItem != null)
            {
                // No reload follows; the available list stays as it is.
                SelectedItems.Remove(SelectedSelectionItem);
            }
        }

        /// <summary>
        /// Matches the names against the loaded DataList. Names not on the list are dropped, and
        /// the first loaded item is used when two loaded items share a name.
        /// </summary>
        protected void LoadSelectedItems()
        {
            SelectedItems = new ObservableCollection<PropertyExtensionItemViewModel>();

            if (OutputItems != null)
            {
                foreach (string item in OutputItems)
                {
                    // DataList must already be populated. Names passed in before the client's
                    // properties load are matched again once they load.
                    var value = DataList.Where(data => data.Data.PropertyName == item).FirstOrDefault();

                    if (value != null)
                    {
                        SelectedItems.Add(new PropertyExtensionItemViewModel(value.Data));
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the client's properties are awaited first, then SelectedItems is
        /// rebuilt from OutputItems. The other way round would match against the previous DataList.
        /// </summary>
        public async void LoadPropertiesForClient(int clientId)
        {
            this.clientId = clientId;
            await LoadDataAsync();
            LoadSelectedItems();
        }

        /// <summary>
        /// This picker only reads properties; saving and creating throw NotSupportedException.
        /// </summary>
        protected override Task<Property> DoSaveItem(Property data)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fetches the property extensions for the client set by LoadPropertiesForClient.
        /// </summary>
        protected override Task<IEnumerable<Property>> ReturnData()
        {
            return propertyExtensionService.ReturnClientPropertyExtensions(clientId);
        }

        protected override Property ReturnNewData()
        {
            throw new NotSupportedException();
        }

        protected override void SetupCommands()
        {
            SetupCommand(() => PreviousCommand, PreviousCommandExecute);
            SetupCommand(() => NextCommand, NextCommandExecute);
            SetupCommand(() => ApplyCommand, ApplyCommandExecute);
            SetupCommand(() => AddCommand, AddCommandExecute);
            SetupCommand(() => RemoveCommand, RemoveCommandExecute);
        }

        private PropertyExtensionItemViewModel _SelectedSelectionItem;
        public PropertyExtensionItemViewModel SelectedSelectionItem
        {
            get { return _SelectedSelectionItem; }
            set
            {
                _SelectedSelectionItem = value;
                RaisePropertyChanged(() => SelectedSelectionItem);
            }
        }

        private ObservableCollection<PropertyExtensionItemViewModel> _SelectedItems;
        /// <summary>
        /// LoadSelectedItems replaces the whole collection, raising one change, while add and
        /// remove edit it in place and rely on the collection's own notifications.
        /// </summary>
        public ObservableCollection<PropertyExtensionItemViewModel> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged(() => SelectedItems);
            }
        }
    }
}
