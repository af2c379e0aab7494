using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Subscriptions;

namespace ClientManagementModule.Interfaces.Subscriptions
{
    /// <summary>
    /// Subscriptions, listed or looked up by id.
    /// </summary>
    public interface ISubscriptionService
    {
        Task<Subscription> ReturnSubscription(int id);

        Task<IEnumerable<Subscription>> ReturnSubscriptions();
    }
}
