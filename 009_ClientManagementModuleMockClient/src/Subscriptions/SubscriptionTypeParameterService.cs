/*
 * Keeps parameter sets for subscription types in a per-instance list, where one type can have
 * several sets told apart by DateFrom. Reads project the list into copies and, per type, sort the
 * newest DateFrom first; SaveChanges inserts or replaces records. Saved changes last only as long
 * as the service object.
 */
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientManagementModule.MockClientService.Subscriptions
{
    public class SubscriptionTypeParameterService : ISubscriptionTypeParameterService
    {
        private List<SubscriptionTypeParameter> dataStore;

        public SubscriptionTypeParameterService()
        {
            // Type 1 has two sets: Id 1 with no DateFrom and Id 41 with one.
            dataStore = new List<SubscriptionTypeParameter>(){
                new SubscriptionTypeParameter{
                    Id = 1,
                    SubscriptionTypeId = 1,
                DateFrom = null,
                MinimumMemberCount = 1,
                MaximumMemberCount = 1,
                IncludedSampleCount = 100,
                SubscriptionTermMonths = 24},
                new SubscriptionTypeParameter{
                     Id = 2,
                    SubscriptionTypeId = 2,
                DateFrom = null,
                MinimumMemberCount = 2,
                MaximumMemberCount = 3,
                IncludedSampleCount = 100,
                SubscriptionTermMonths = 24},
                new SubscriptionTypeParameter{
                    Id = 3,
                    SubscriptionTypeId = 3,
                DateFrom = null,
                MinimumMemberCount = 1,
                MaximumMemberCount = 0,
                IncludedSampleCount = 0,
                SubscriptionTermMonths = 24} ,
                        new SubscriptionTypeParameter{
                    Id = 41,
                    SubscriptionTypeId = 1,
                    DateFrom = new DateTime(2016,5,15),
                    MinimumMemberCount = 1,
                    MaximumMemberCount = 1,
                    IncludedSampleCount = 105,
                    SubscriptionTermMonths = 24}

            };
        }

        /// <summary>
        /// Builds a new SubscriptionTypeParameter for each stored one; the query is deferred, so
        /// copies are made on each enumeration.
        /// </summary>
        private async Task<IEnumerable<SubscriptionTypeParameter>> ReturnSubscriptionTypeParameters()
        {
            return from v in dataStore
                   select new SubscriptionTypeParameter
                   {
                       Id = v.Id,
                       SubscriptionTypeId = v.SubscriptionTypeId,
                       DateFrom = v.DateFrom,
                       MinimumMemberCount = v.MinimumMemberCount,
                       MaximumMemberCount = v.MaximumMemberCount,
                       IncludedSampleCount = v.IncludedSampleCount,
                       SubscriptionTermMonths = v.SubscriptionTermMonths
                   };
        }

        public async Task<IEnumerable<SubscriptionTypeParameter>> ReturnSubscriptionTypeParameters(int subscriptionTypeId)
        {
            // A null DateFrom counts as lowest when sorting, so under descending order dated sets
            // come first and undated ones last; for type 1 this gives Id 41, then Id 1.
            return (await ReturnSubscriptionTypeParameters()).Where(v => v.SubscriptionTypeId == subscriptionTypeId).OrderByDescending(v => v.DateFrom);
        }

        /// <summary>
        /// Runs synchronously and stores the passed object itself. A negative Id inserts one above
        /// the largest Id, so the first insert over the seed gets 42, not 4. Any other Id replaces
        /// the matching record at its position, and an unmatched Id leaves the list as it was while
        /// data is still returned.
        /// </summary>
        public async Task<SubscriptionTypeParameter> SaveChanges(SubscriptionTypeParameter data)
        {
            if (data.Id < 0)
            {//insert
                if (!dataStore.Where(v => v.Id == data.Id).Any())
                {
                    data.Id = dataStore.Max(v => v.Id) + 1;

                    dataStore.Add(data);
                }
            }
            else
            {//update

                var existing = dataStore.Where(v => v.Id == data.Id);

                if (existing.Any())
                {
                    var d = existing.First();

                    var index = dataStore.IndexOf(d);
                    dataStore.Remove(d);
                    dataStore.Insert(index, data);
                }
            }

            return data;

        }
    }
}
