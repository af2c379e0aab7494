using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Subscriptions;

namespace ClientManagementModule.Interfaces.Clients
{
    /// <summary>
    /// Clients' memberships of subscriptions, by client or by subscription.
    /// </summary>
    public interface IClientSubscriptionService
    {
        Task<IEnumerable<ClientSubscription>> ReturnClientSubscriptions(int clientId);

        Task<IEnumerable<ClientSubscription>> ReturnClientSubscriptionsBySubscription(int id);
    }
}
