/*
 * Keeps contacts linked to properties in a list shared by all instances and seeded once. Reads
 * copy every entry and then filter by property; SaveChanges adds an entry with the next free id
 * when the incoming Id is negative, or swaps in the caller's object at the matching entry's
 * position otherwise.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using System.Linq;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    public class PropertyContactService : IPropertyContactService
    {
        /// <summary>
        /// Static, so saved contacts stay visible to every later instance.
        /// </summary>
        private static List<PropertyContact> dataStore;

        public PropertyContactService()
        {
            if (dataStore == null)
            {
                dataStore = new List<PropertyContact>
                    {
                        new PropertyContact
                        {
                            Id = 1,
                            PropertyId = 1,
                            ContactId = 1,
                            ContactRelationship = "Farm Owner",
                            IsPrimary = true,
                            ReceivesResults = true,
                        },
                        new PropertyContact
                        {
                            Id = 2,
                            PropertyId = 1,
                            ContactId = 2,
                            ContactRelationship = "Farm Manager",
                            IsPrimary = false,
                            ReceivesResults = true,
                        },
                        new PropertyContact
                        {
                            Id = 3,
                            PropertyId = 2,
                            ContactId = 3,
                            ContactRelationship = "Farm Worker",
                            IsPrimary = false,
                            ReceivesResults = false,
                        }
                    };
            }
                
        }

        /// <summary>
        /// Private overload with no parameter; the public one filters its copies, so callers never
        /// receive a stored object.
        /// </summary>
        private async Task<IEnumerable<PropertyContact>> ReturnPropertyContacts()
        {
            return dataStore.Select(v => new PropertyContact
                                               {
                                                   Id = v.Id,
                                                   ContactId = v.ContactId,
                                                   ContactRelationship = v.ContactRelationship,
                                                   IsPrimary = v.IsPrimary,
                                                   PropertyId = v.PropertyId,
                                                   ReceivesResults = v.ReceivesResults
                                               });
        }

        public async Task<IEnumerable<PropertyContact>> ReturnPropertyContacts(int propertyId)
        {
            // Property 1 yields contacts with Id 1 and 2, property 2 yields Id 3, and an unknown
            // property an empty sequence.
            return (await ReturnPropertyContacts()).Where(v => v.PropertyId == propertyId);
        }

        public async Task<PropertyContact> SaveChanges(PropertyContact data)
        {
            if (data.Id < 0)
            {
                // A negative id already in the store blocks the add, and data is returned
                // unchanged.
                if (!dataStore.Where(v => v.Id == data.Id).Any())
                {
                    // With the seeded ids 1 to 3, the first new contact gets Id 4, the next 5.
                    data.Id = dataStore.Max(v => v.Id) + 1;

                    dataStore.Add(data);
                }
            }
            else
            {
                // A non-negative id with no match stores nothing and returns data as given.
                var currentItem = dataStore.Where(v => v.Id == data.Id);
                if (currentItem.Any())
                {
                    var existing = currentItem.First();
                    var index = dataStore.IndexOf(existing);

                    dataStore.Remove(existing);
                    // Using the same index keeps the order that ReturnPropertyContacts yields; the
                    // caller's object itself now sits in the store.
                    dataStore.Insert(index, data);
                }
            }

            return data;
        }
    }
}
