/*
 * Serves subscriptions from an in-memory list held in a static field, seeded once by the first
 * instance and shared by all. Both read methods project stored records into new Subscription
 * objects, so callers receive copies. There is no write path here, so the seed is the whole data
 * set.
 */
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.MockClientService.Subscriptions
{
    public class SubscriptionService : ISubscriptionService
    {
        private static List<Subscription> dataStore;

        public SubscriptionService()
        {
            // Seeding only when null keeps later constructions from rebuilding the list. The first
            // record takes its DateFrom and DateTo from the clock at that moment, so they vary
            // between runs.
            if (dataStore == null)
            {
                dataStore = new List<Subscription> {
                    new Subscription {
                        Active = true,
                        DateFrom = DateTime.Now,
                        DateTo = DateTime.Now,
                        Id = 1,
                        ManagingAgentId = 1,
                        SubscriptionTypeId = 1
                    }, new Subscription {
                        Active = true,
                        DateFrom = DateTime.Parse("2015-10-08"),
                        Id = 2,
                        ManagingAgentId = 2,
                        SubscriptionTypeId = 2
                    }
                };
            }
        }

        public async Task<Subscription> ReturnSubscription(int id)
        {
            // SingleOrDefault runs the query inside Task.Run, so the copy is built before the task
            // completes. It yields the default, null for a reference type, when no Id matches, and
            // throws InvalidOperationException if two records share the Id.
            return await Task.Run(() => (from subscription in dataStore
                                         where id == subscription.Id
                                         select new Subscription
                                         {
                                             Active = subscription.Active,
                                             DateFrom = subscription.DateFrom,
                                             DateTo = subscription.DateTo,
                                             ManagingAgentId = subscription.ManagingAgentId,
                                             Id = subscription.Id,
                                             SubscriptionTypeId = subscription.SubscriptionTypeId
                                         }).SingleOrDefault());
        }

        public async Task<IEnumerable<Subscription>> ReturnSubscriptions()
        {
            // Unlike ReturnSubscription, this returns the deferred query, so the copies are built
            // each time the caller enumerates the result, not inside the task.
            return await Task.Run(() => from subscription in dataStore
                                        select new Subscription
                                        {
                                            Active = subscription.Active,
                                            DateFrom = subscription.DateFrom,
                                            DateTo = subscription.DateTo,
                                            ManagingAgentId = subscription.ManagingAgentId,
                                            Id = subscription.Id,
                                            SubscriptionTypeId = subscription.SubscriptionTypeId
                                        });
        }
    }
}
