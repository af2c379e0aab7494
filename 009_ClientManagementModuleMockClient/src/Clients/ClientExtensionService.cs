/*
 * Keeps client account extensions in a list shared by every instance of the service, seeded with
 * one account the first time any instance is built. Reads go through a projection that hands out
 * fresh Account copies, so callers can edit what they get back without touching the store until
 * they pass it to SaveChanges. SaveChanges treats a negative Id as a new record and gives it the
 * next id, while a non-negative Id replaces the matching entry at the same list position.
 */
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using System.Collections.Generic;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    /// <summary>
    ///     A mock implementation of the IClientExtensionService
    /// </summary>
    public class ClientExtensionService : IClientExtensionService
    {
        /// <summary>
        /// Static, so all instances read and write the same list for the life of the process.
        /// </summary>
        private static List<Account> dataStore;

        /// <summary>
        /// Creates a new instance of the ClientExtensionService
        /// </summary>
        public ClientExtensionService()
        {
            // Only the first construction seeds; later instances see the list as it was last
            // saved, including added or replaced accounts.
            if (dataStore == null)
            {
                dataStore = new List<Account>
                {
                    new Account("john.doe", 1 ,1) 
                    {
                        Id = 1,
                        Active = true,
                        LoginId = 1,
                        BillingCountryId = 164,
                        BillingAddress = "123 Test St",
                        BillingCity = "Moscow",
                        BillingSuburb = "Grafton",
                        BillingPostCode = "9075",
                        BillingRegion = "Southland",
                        ClientManagerId = 1,
                        ContactId = 1,
                        ContactRelationship = "Farm Owner"

                    }
                };
            }
                
        }

        /// <summary>
        /// Returns all the clients that are available.
        /// </summary>
        /// <returns></returns>
        private async Task<IEnumerable<Account>> ReturnClientExtensions()
        {
            // Select is deferred: every enumeration of the result builds new copies, so two passes
            // over it give distinct objects with equal values.
            return  dataStore.Select(v => new Account(v.Username, v.BillingInformationId, v.LaboratoryId)
                                            {
                                                Id = v.Id,
                                                Active = v.Active,
                                                LoginId = v.LoginId,
                                                BillingCountryId = v.BillingCountryId,
                                                BillingAddress = v.BillingAddress,
                                                BillingCity = v.BillingCity,
                                                BillingSuburb = v.BillingSuburb,
                                                BillingPostCode = v.BillingPostCode,
                                                BillingRegion = v.BillingRegion,
                                                BillingRuralDelivery = v.BillingRuralDelivery,
                                                ClientManagerId = v.ClientManagerId,
                                                ContactId = v.ContactId,
                                                ClientId = v.ClientId,
                                                ContactRelationship = v.ContactRelationship
                                            });
        }

        public async Task<Account> ReturnClientExtension(int id)
        {
            // Any and then First each enumerate the filtered query, so the returned object is a
            // copy made by the second pass.
            var items = (await ReturnClientExtensions()).Where(v => v.Id == id);
            if (items.Any())
                return items.First();
            // No account with that id gives null.
            return null;
        }

        public async Task<Account> SaveChanges(Account data)
        {
            if (data.Id < 0)
            {
                // A new record is added only if no stored account already carries the same
                // negative id; otherwise nothing is stored and data comes back with its negative
                // id.
                if (!dataStore.Where(v => v.Id == data.Id).Any())
                {
                    // With the seeded store holding Id 1, the first new account gets Id 2.
                    data.Id = dataStore.Max(v => v.Id) + 1;

                    // The caller's own object is stored, so later changes made to it show up in
                    // the store.
                    dataStore.Add(data);
                }
            }
            else
            {
                // Id 0 or any non-negative id with no match falls through without storing
                // anything.
                var currentItem = dataStore.Where(v => v.Id == data.Id);
                if (currentItem.Any())
                {
                    var existing = currentItem.First();
                    var index = dataStore.IndexOf(existing);

                    dataStore.Remove(existing);
                    // Inserting at the old index keeps the list order, so reads return accounts in
                    // the same sequence as before the save.
                    dataStore.Insert(index, data);
                }
            }

            return data;
        }
    }
}
