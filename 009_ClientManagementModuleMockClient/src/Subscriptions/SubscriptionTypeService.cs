/*
 * Keeps three subscription types in a per-instance list, reads them out as copies and inserts or
 * replaces them through SaveChanges.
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
    public class SubscriptionTypeService : ISubscriptionTypeService
    {
        private List<SubscriptionType> dataStore;

        public SubscriptionTypeService()
        {
            // Each type sets only one of ForClient and ForAgent; the other keeps the model's
            // default.
            dataStore = new List<SubscriptionType>(){
                new SubscriptionType{
                    Id = 1,
                    Name = "Single",
                    Code = "END1",
                    ForClient = true
                },
                new SubscriptionType{
                    Id = 2,
                    Name = "Shared",
                    Code = "END2",
                    ForClient = true
                },
                new SubscriptionType{
                    Id = 3,
                    Name = "Commercial",
                    Code = "COM1",
                    ForAgent = true
                }
            };
        }

        public async Task<IEnumerable<SubscriptionType>> ReturnSubscriptionTypes()
        {
            // This is a deferred projection: each enumeration builds new SubscriptionType objects,
            // so edits to results reach the list only through SaveChanges.
            return from v in dataStore
                   select new SubscriptionType
                   {
                       Id = v.Id,
                       Name = v.Name,
                       Code = v.Code,
                       ForAgent = v.ForAgent,
                       ForClient = v.ForClient
                   };
        }

        /// <summary>
        /// A negative Id gets the next Id after the largest, 4 for the first insert over the seed.
        /// Any other Id swaps the passed object into the matching record's slot, keeping list
        /// order. Unmatched Ids change nothing, yet data is returned either way.
        /// </summary>
        public async Task<SubscriptionType> SaveChanges(SubscriptionType data)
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
