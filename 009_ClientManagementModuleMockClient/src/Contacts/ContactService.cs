/*
 * Serves contacts from a static in-memory list seeded with nine records, so every instance shares
 * the same data for the life of the process. All reads pass through ReturnContacts, which projects
 * stored records into new Contact objects, so lookups, id batches and pages hand out copies.
 * SaveChanges is the only writer: a negative Id inserts with the next free Id, and any other Id
 * replaces the matching record in place.
 */
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.MockClientService.Contacts
{
    public class ContactService : IContactService
    {
        private static List<Contact> dataStore;

        public ContactService()
        {
            // Seeding only while the list is null keeps a later construction from discarding
            // records saved through another instance.
            if (dataStore == null)
            {
                dataStore = new List<Contact>(){
                    new Contact{ Id = 1,
                FirstName = "John",
                LastName = "Doe",
                Active = true,
                Email ="John.Doe@test.com",
                Fax ="03 3145511",
                PhoneLandLine="03 4975732",
                PhoneMobile ="021 123421"
                },
                new Contact{ Id = 2,
                FirstName = "Jane",
                LastName = "Doe",
                Active = true,
                Email ="Jane.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 3,
                FirstName = "Jack",
                LastName = "Doe",
                Active = true,
                Email ="Jack.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 4,
                FirstName = "Bob",
                LastName = "Doe",
                Active = true,
                Email ="Bob.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 5,
                FirstName = "James",
                LastName = "Doe",
                Active = true,
                Email ="James.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 6,
                FirstName = "Billy",
                LastName = "Doe",
                Active = true,
                Email ="Billy.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 7,
                FirstName = "Grant", LastName = "Doe", Active = true,
                Email ="Grant.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 8,
                FirstName = "Harry",
                LastName = "Doe",
                Active = true,
                Email ="Harry.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"
                },
                new Contact{ Id = 9,
                FirstName = "Fred",
                LastName = "Doe",
                Active = true ,
                Email ="Fred.Doe@test.com",
                Fax ="04 3145513",
                PhoneLandLine="04 4975736",
                PhoneMobile ="027 123421"}
                };
            }
        }
        /// <summary>
        /// Calls ReturnContact once per id, so results follow the order of ids, repeat for repeated
        /// ids and hold null for unmatched ones; for example, ids 2 and 99 give a copy of Jane,
        /// then null.
        /// </summary>
        public async Task<IEnumerable<Contact>> ReturnContactsByIds(IEnumerable<int> ids)
        {
            var contacts = new List<Contact>();

            foreach (var id in ids)
            {
                contacts.Add(await ReturnContact(id));
            }

            return contacts;
        }


        public async Task<Contact> ReturnContact(int contactId)
        {
            // Any and First each enumerate this deferred query, and each pass makes fresh copies;
            // the copy from First is returned, or null when no Id matches.
            var contact = (await ReturnContacts()).Where(v => v.Id == contactId);

            if (contact.Any())
            {
                return contact.First();
            }

            return null;
        }

        public async Task<IEnumerable<Contact>> ReturnContacts()
        {
            // Task.Run hands back the query unevaluated, and the select runs on each enumeration,
            // so editing a returned contact changes nothing stored until it goes through
            // SaveChanges.
            return await Task.Run(() => from v in dataStore
                                        select new Contact
                                        {
                                            Id = v.Id,
                                            FirstName = v.FirstName,
                                            LastName = v.LastName,
                                            Active = v.Active,
                                            Email = v.Email,
                                            Fax = v.Fax,
                                            PhoneLandLine = v.PhoneLandLine,
                                            PhoneMobile = v.PhoneMobile
                                        }
                                 );
        }

        public async Task<PagedData<Contact>> ReturnPagedContacts(int pageNumber, int pageSize)
        {
            var contacts = await ReturnContacts();
            // Pages are 1-based: page 2 of size 4 over the nine seeded contacts skips 4 and
            // returns Id 5 to 8.
            var offset = (pageNumber - 1) * pageSize;
            var totalCount = contacts.Count();
            // True while records lie past this page: page 2 gives 9 > 8, true; page 3 gives 9 >
            // 12, false, and returns only Id 9.
            var next = totalCount > (offset + pageSize);

            return new PagedData<Contact>(contacts.Skip(offset).Take(pageSize), totalCount, next);
        }

        /// <summary>
        /// Stores the passed object itself and returns it, even when an update's Id matches nothing
        /// and the list is left unchanged.
        /// </summary>
        public async Task<Contact> SaveChanges(Contact data)
        {
            return await Task.Run(() =>
            {
                if (data.Id < 0)
                {//insert
                    if (!dataStore.Where(v => v.Id == data.Id).Any())
                    {
                        // New Ids follow the largest stored one, so the first insert over the seed
                        // gets 10. The list never shrinks, so Max always has elements.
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

                        // Removing then inserting at the same index swaps in the new object
                        // without moving the record, so paging order is unchanged.
                        var index = dataStore.IndexOf(d);
                        dataStore.Remove(d);
                        dataStore.Insert(index, data);
                    }
                }

                return data;
            }
                                 );
        }
    }
}
