using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Subscriptions;

namespace ClientManagementModule.Interfaces.Subscriptions
{
    /// <summary>
    /// The parameters of a subscription type, listed and saved.
    /// </summary>
    public interface ISubscriptionTypeParameterService
    {
        Task<IEnumerable<SubscriptionTypeParameter>> ReturnSubscriptionTypeParameters(int subscriptionTypeId);

        Task<SubscriptionTypeParameter> SaveChanges(SubscriptionTypeParameter data);
    }
}
