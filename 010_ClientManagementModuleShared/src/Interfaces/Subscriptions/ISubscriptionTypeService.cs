/*
 * Declares the async contract for subscription types: list them all, or save one, where
 * SaveChanges hands a SubscriptionType back to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Subscriptions;

namespace ClientManagementModule.Interfaces.Subscriptions
{
    /// <summary>
    /// Subscription types, listed and saved.
    /// </summary>
    public interface ISubscriptionTypeService
    {
        Task<IEnumerable<SubscriptionType>> ReturnSubscriptionTypes();

        Task<SubscriptionType> SaveChanges(SubscriptionType data);
    }
}
