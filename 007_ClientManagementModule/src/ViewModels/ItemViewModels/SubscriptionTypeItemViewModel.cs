/*
 * Wraps a subscription type record in the base item view model; the class adds no members of its
 * own.
 */
using ClientManagementModule.Shared.Models.Subscriptions;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class SubscriptionTypeItemViewModel : ItemViewModelBase<SubscriptionType>
    {
        public SubscriptionTypeItemViewModel(SubscriptionType data)            
            : base(data)
        {
        }
    }
}
