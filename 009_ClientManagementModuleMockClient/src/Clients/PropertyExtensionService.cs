/*
 * Keeps an in-memory list of properties, each tied to a client by ClientId. Reads go through a
 * private method that projects every stored property into a new copy, and the public lookup
 * filters those copies by client. Saves work on the same list: a negative Id appends the record
 * with a freshly allocated Id, and any other Id replaces the entry with that Id in place. No code
 * here awaits anything, so each call completes synchronously before its task is returned.
 */
namespace ClientManagementModule.MockClientService.Clients
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using ClientManagementModule.Interfaces.Clients;
    using ClientManagementModule.Shared.Models.Clients;

    public class PropertyExtensionService : IPropertyService
    {
        private List<Property> dataStore;

        public PropertyExtensionService()
        {
            // The seed holds three properties: client 1 owns Ids 1 and 2, and client 2 owns Id 3.
            // Each client has exactly one entry with IsPrimary set. Only the second entry sets
            // RuralDelivery, and only the hosted one carries a Username.
            this.dataStore = new List<Property>
                                 {
                                     new Property
                                         {
                                             Id = 1,
                                             Active = true,
                                             ClientId = 1,
                                             PropertyName = "Property 1",
                                             CountryId = 164,
                                             IsPrimary = true,
                                             Address = "123 Test St",
                                             City = "Vladivostok",
                                             Suburb = "Glenfield",
                                             PostCode = "2133",
                                             Region = "Northland",
                                             IsHosted = false,
                                             Username = null
                                         },
                                     new Property
                                         {
                                             Id = 2,
                                             Active = true,
                                             ClientId = 1,
                                             PropertyName = "Property 2",
                                             CountryId = 164,
                                             IsPrimary = false,
                                             Address = "321 Trial Rd",
                                             City = "Perm",
                                             Suburb = "Northcote",
                                             RuralDelivery = true,
                                             PostCode = "6324",
                                             Region = "Southland",
                                             IsHosted = true,
                                             Username = "Client1Property2"
                                         },
                                     new Property
                                         {
                                             Id = 3,
                                             Active = true,
                                             ClientId = 2,
                                             PropertyName = "Property 3",
                                             CountryId = 164,
                                             IsPrimary = true,
                                             Address = "54 Doe Lane",
                                             City = "Chicago",
                                             Suburb = "Gold Coast",
                                             PostCode = "8300",
                                             Region = "Canterbury",
                                             IsHosted = false,
                                             Username = null
                                         }
                                 };
        }

        /// <summary>
        /// The Select is deferred, so the copies are made each time the caller enumerates, not when
        /// this method returns. Callers get detached objects, and changes to them do nothing until
        /// they are passed to SaveChanges.
        /// </summary>
        private async Task<IEnumerable<Property>> ReturnPropertyExtensions()
        {
            return
                this.dataStore.Select(
                    v =>
                    new Property
                        {
                            Id = v.Id, 
                            Active = v.Active, 
                            ClientId = v.ClientId, 
                            PropertyName = v.PropertyName, 
                            CountryId = v.CountryId, 
                            IsPrimary = v.IsPrimary, 
                            Address = v.Address, 
                            PostCode = v.PostCode, 
                            Region = v.Region, 
                            IsHosted = v.IsHosted, 
                            Username = v.Username, 
                            PropertyId = v.PropertyId, 
                            City = v.City, 
                            RuralDelivery = v.RuralDelivery, 
                            Suburb = v.Suburb
                        });
        }

        public async Task<IEnumerable<Property>> ReturnClientPropertyExtensions(int clientId)
        {
            // The filter runs over the copies. For example, clientId 1 yields the properties with
            // Ids 1 and 2, and an unknown clientId yields an empty sequence rather than null.
            return (await this.ReturnPropertyExtensions()).Where(v => v.ClientId == clientId);
        }

        public async Task<Property> SaveChanges(Property data)
        {
            // A negative Id marks a record that has no Id yet; 0 and above are treated as updates.
            if (data.Id < 0)
            {
                // new record has no Id allocated from database
                if (!this.dataStore.Where(v => v.Id == data.Id).Any())
                {
                    // Push back the new Id with record
                    data.Id = this.dataStore.Max(v => v.Id) + 1;
                    // The passed object itself is stored, so the Id written above is visible to
                    // the caller.
                    this.dataStore.Add(data);
                }
            }
            else
            {
                // Only the first match is replaced; if nothing matches, the list is left as it
                // was.
                var existing = this.dataStore.Where(v => v.Id == data.Id);
                if (existing.Any())
                {
                    var old = existing.First();
                    int location = this.dataStore.IndexOf(old);

                    this.dataStore.Remove(old);
                    // Reinserting at the removed entry's index keeps the list order that reads
                    // return.
                    this.dataStore.Insert(location, data);
                }
            }

            // The same instance is returned whether it was added, replaced or not stored at all.
            return data;
        }
    }
}
