/*
 * Wraps one subscription type parameter in the base item view model; the class itself declares no
 * extra members.
 */
using ClientManagementModule.Shared.Models.Subscriptions;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class SubscriptionTypeParameterItemViewModel : ItemViewModelBase<SubscriptionTypeParameter>
    {
        public SubscriptionTypeParameterItemViewModel(SubscriptionTypeParameter data)            
            : base(data)
        {
        }
    }
}
