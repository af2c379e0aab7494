/*
 * Serves a fixed set of client subscriptions from a list shared across instances, seeded once on
 * first construction. Both lookups filter that list, one by client and one by subscription, and
 * return copies so callers cannot alter the stored entries. The class offers reads only, so the
 * four seeded records are all it ever holds.
 */
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Subscriptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientManagementModule.MockClientService.Clients
{
    public class ClientSubscriptionService : IClientSubscriptionService
    {
        /// <summary>
        /// Static: every instance reads the same four records.
        /// </summary>
        private static List<ClientSubscription> dataStore;

        public ClientSubscriptionService()
        {
            // Later instances skip seeding, so the values set below are fixed by whichever
            // construction runs first.
            if (dataStore == null)
            {
                dataStore = new List<ClientSubscription>
                            {
                                new ClientSubscription
                                {
                                    // DateFrom here is taken from the clock when the store is
                                    // seeded, so it reflects that first construction rather than
                                    // the time of a query; entries without DateTo keep that
                                    // property's default value.
                                    Active=true,
                                    ClientId=1,
                                    Id=1,
                                    SubscriptionId=1,
                                    DateFrom = DateTime.Now,
                                    DateTo = DateTime.Parse("2020-10-08"),
                                },
                                new ClientSubscription
                                {
                                    Active=true,
                                    ClientId=1,
                                    Id=2,
                                    DateFrom = DateTime.Parse("2015-10-08"),
                                    SubscriptionId=2,
                                },
                                new ClientSubscription
                                {
                                    Active=true,
                                    ClientId=3,
                                    Id=3,
                                    DateFrom = DateTime.Parse("2015-10-08"),
                                    SubscriptionId=1,
                                },
                                new ClientSubscription
                                {
                                    Active=true,
                                    ClientId=3,
                                    Id=4,
                                    SubscriptionId=2,
                                    DateFrom = DateTime.Now,
                                    DateTo = DateTime.Parse("2025-10-08"),
                                },
                            };
            }
        }
        public async Task<IEnumerable<ClientSubscription>> ReturnClientSubscriptions(int clientId)
        {
            // Task.Run hands back the query itself; the filter and copies run when the caller
            // enumerates the result, and again on each enumeration.
            return await Task.Run(() =>
                   {
                       // Client 1 yields the records with Id 1 and 2, client 3 yields Id 3 and 4,
                       // and any other client an empty sequence.
                       return dataStore.Where(v => clientId == v.ClientId)
                                       .Select(v => new ClientSubscription
                                       {
                                           Id = v.Id,
                                           Active = v.Active,
                                           ClientId = v.ClientId,
                                           SubscriptionId = v.SubscriptionId,
                                           DateFrom = v.DateFrom,
                                           DateTo = v.DateTo,
                                       });
                   });
        }

        public async Task<IEnumerable<ClientSubscription>> ReturnClientSubscriptionsBySubscription(int id)
        {
            return await Task.Run(() =>
            {
                // Matches on SubscriptionId, not on the record Id: id 1 yields records 1 and 3, id
                // 2 yields records 2 and 4.
                return dataStore.Where(v => id == v.SubscriptionId)
                                .Select(v => new ClientSubscription
                                {
                                    Id = v.Id,
                                    Active = v.Active,
                                    ClientId = v.ClientId,
                                    SubscriptionId = v.SubscriptionId,
                                    DateFrom = v.DateFrom,
                                    DateTo = v.DateTo,
                                });
            });
        }
    }
}
