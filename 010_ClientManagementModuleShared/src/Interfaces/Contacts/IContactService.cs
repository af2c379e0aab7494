/*
 * Declares the async contract for contacts: fetch one by id, several by a list of ids, all of
 * them, or one page wrapped in PagedData, and save a contact, which hands a Contact back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Contacts;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Interfaces.Contacts
{
    /// <summary>
    /// Contacts: looked up, listed, paged and saved.
    /// </summary>
    public interface IContactService
    {
        Task<IEnumerable<Contact>> ReturnContactsByIds(IEnumerable<int> ids);

        Task<Contact> ReturnContact(int contactId);

        Task<IEnumerable<Contact>> ReturnContacts();

        Task<PagedData<Contact>> ReturnPagedContacts(int pageNumber, int pageSize);

        Task<Contact> SaveChanges(Contact data);
    }
}
