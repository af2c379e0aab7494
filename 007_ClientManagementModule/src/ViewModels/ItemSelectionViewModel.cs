/*
 * A selection dialog keeps two lists: items loaded from the client selection service, and the
 * items the user has picked from them. LoadData starts a load and keeps its task, so later code
 * can wait until DataList is filled. Assigning OutputItems rebuilds the picked list by matching
 * each string against the Text of loaded items. Apply copies the picked items' Text back into that
 * same list, sets Status to true and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalreTra.ViewModels;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.ViewModels.ItemViewModels;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.Interfaces.Clients;
using System.Collections.ObjectModel;
using FecpakG2DataSync.Helpers.Attributes;

namespace ClientManagementModule.ViewModels
{
    public class ItemSelectionViewModel : ViewModelBaseExtended<ItemSelectionItem, ItemSelectionItemViewModel, ValidateItemSelection>
    {
        private IClientSelectionService clientSelectionService;
        /// <summary>
        /// Holds the task of the latest load; LoadSelectedItems awaits it so that matching runs
        /// against a filled DataList.
        /// </summary>
        private Task dataLoadingAsync;
        private List<string> _OutputItems;

        public ItemSelectionViewModel(IClientSelectionService clientSelectionService)
        {
            this.clientSelectionService = clientSelectionService;
            // Paging starts at page 1 with a page size of 8; the first load is started without
            // being awaited.
            this.PageNumber = 1;
            this.PageSize = 8;
            LoadData();
        }

        #region "Paging"

        /// <summary>
        /// Gets the Move back one page command
        /// </summary>
        public RelayCommand PreviousCommand { get; set; }
        private void PreviousCommandExecute()
        {
            // Page 1 is the lower bound, so Previous does nothing there and no reload starts.
            if (!IsFirstPage)
            {
                this.PageNumber--;
                LoadData();
            }
        }

        /// <summary>
        /// Gets the Move forward one page command
        /// </summary>
        public RelayCommand NextCommand { get; set; }
        private void NextCommandExecute()
        {
            // Forward paging depends entirely on HasMorePages; while it is false, Next does
            // nothing.
            if (this.HasMorePages)
            {
                this.PageNumber++;
                LoadData();
            }
        }
        #endregion
        
        #region "Command"
        public RelayCommand ApplyCommand { get; set; }
        private void ApplyCommandExecute()
        {
            // With no list assigned, nothing is copied and Status stays false, but the dialog
            // still closes.
            if (OutputItems != null)
            {
                this.Status = true;
                // The caller's list is cleared and refilled in place, so anyone holding the
                // reference sees the result; for example, picked items with Text "A" and "B" leave
                // OutputItems as ["A", "B"].
                OutputItems.Clear();
                foreach (var item in SelectedItems)
                {
                    OutputItems.Add(item.Data.Text);
                }
            }
            CloseCommand.Execute();
        }

        public RelayCommand AddCommand { get; set; }
        private void AddCommandExecute()
        {
            if (SelectedItem != null)
            {
                // An item whose Id and Text both match an existing entry is skipped, so the picked
                // list holds no duplicates; the reload below runs either way.
                if (SelectedItems.Where(item => item.Data.Id == this.SelectedItem.Data.Id && this.SelectedItem.Data.Text == item.Data.Text).Count() <= 0)
                {
                    SelectedItems.Add(this.SelectedItem);
                }
                LoadData();
            }
        }

        public RelayCommand RemoveCommand { get; set; }
        private void RemoveCommandExecute()
        {
            if (SelectedSelectionItem != null)
            {
                // Removal only touches the picked list and does not reload DataList.
                SelectedItems.Remove(SelectedSelectionItem);
            }
        }

        protected override void SetupCommands()
        {
            this.SetupCommand(() => this.PreviousCommand, PreviousCommandExecute);
            this.SetupCommand(() => this.NextCommand, NextCommandExecute);
            this.SetupCommand(() => this.ApplyCommand, ApplyCommandExecute);
            this.SetupCommand(() => this.AddCommand, AddCommandExecute);
            this.SetupCommand(() => this.RemoveCommand, RemoveCommandExecute);
        }

        protected override Task<ItemSelectionItem> DoSaveItem(ItemSelectionItem data) =>
            this.clientSelectionService.SaveChanges(data);

        protected override ItemSelectionItem ReturnNewData() => new ItemSelectionItem();

        protected override Task<IEnumerable<ItemSelectionItem>> ReturnData() =>
            this.clientSelectionService.ReturnsClientSelectionItems();
        #endregion “Command”
        public List<string> OutputItems
        {
            get { return _OutputItems; }
            internal set
            {
                // Only a different list reference triggers a rebuild; assigning the same list
                // again changes nothing.
                if (value != _OutputItems)
                {
                    _OutputItems = value;
                    LoadSelectedItems();
                }
            }
        }
        public bool Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it: SelectedItems becomes empty at once
        /// and fills only after the pending load finishes.
        /// </summary>
        protected async void LoadSelectedItems()
        {
            SelectedItems = new ObservableCollection<ItemSelectionItemViewModel>();
            if (OutputItems != null)
            {
                await dataLoadingAsync;
                foreach (var item in OutputItems)
                {
                    // Each string selects the first loaded item with equal Text, and strings with
                    // no match are dropped; for example, ["A", "Z"] with only A loaded yields one
                    // picked item.
                    var matches = DataList.Where((ItemSelectionItemViewModel data) => data.Data.Text == item);
                    if(matches.Count() != 0)
                        SelectedItems.Add(matches.First());
                }
            }
        }

        private void LoadData()
        {
            dataLoadingAsync = LoadDataAsync();
        }

        private int _PageNumber;

        public int PageNumber
        {
            get { return this._PageNumber; }
            set
            {
                this._PageNumber = value;
                // IsFirstPage is computed from PageNumber, so its change notice is raised here
                // whenever the page changes.
                RaisePropertyChanged(() => IsFirstPage);
            }
        }

        public int PageSize { get; set; }

        public bool IsFirstPage { get { return this.PageNumber == 1; } }

        private bool _HasMorePages;
        /// <summary>
        /// Setting this property raises a change notice for HasMorePages.
        /// </summary>
        public bool HasMorePages
        {
            get { return this._HasMorePages; }
            set
            {
                this._HasMorePages = value;
                RaisePropertyChanged("HasMorePages");
            }
        }

        private ItemSelectionItemViewModel _SelectedSelectionItem;
        public ItemSelectionItemViewModel SelectedSelectionItem
        {
            get { return this._SelectedSelectionItem; }
            set
            {
                this._SelectedSelectionItem = value;
                RaisePropertyChanged("SelectedSelectionItem");
            }
        }
        private ObservableCollection<ItemSelectionItemViewModel> _SelectedItems;
        public ObservableCollection<ItemSelectionItemViewModel> SelectedItems
        {
            get { return this._SelectedItems; }
            set
            {
                this._SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }
    }
}
