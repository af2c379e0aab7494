/*
 * Wraps one selectable item in the base item view model, adding no members of its own.
 */
using ClientManagementModule.Shared.Models.Clients;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class ItemSelectionItemViewModel : ItemViewModelBase<ItemSelectionItem>
    {
        public ItemSelectionItemViewModel(ItemSelectionItem data)
            : base(data)
        {
        }
    }
}
