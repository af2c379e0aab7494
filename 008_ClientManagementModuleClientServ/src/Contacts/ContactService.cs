/*
 * Client for contact records: single, all, by id list and paged reads, plus saves, against the
 * ContactService controller. Every working member goes through the base helpers, so failures come
 * back as null after LogErrorEvent fires. The two company-id members throw instead of calling the
 * server.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using Newtonsoft.Json;
using LorvaTec.Shared;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.ClientService.Contacts
{
    public class ContactService : BaseClientService, IContactService
    {
        public async Task<IEnumerable<Contact>> ReturnContactsByIds(IEnumerable<int> ids)
        {
            // Uses the upload path to read: the id list is sent as a JSON body and the reply is
            // parsed as contacts, since TSource and TResult differ here.
            return
                await
                    RunUploadRequest<IEnumerable<int>, IEnumerable<Contact>>(ids,
                        MethodHelpers.GetCurrentMethod(nameof(ReturnContactsByIds)));
        }

        public async Task<Contact> ReturnContact(int contactId)
        {
            return
                await
                    RunDownloadRequest<Contact>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnContact)),
                        "?contactId={0}", contactId);

        }

        public async Task<IEnumerable<Contact>> ReturnContacts()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<Contact>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnContacts)));
        }

        public async Task<PagedData<Contact>> ReturnPagedContacts(int pageNumber, int pageSize)
        {
            // Page number and size fill the two query placeholders in order, e.g. 2 and 25 give
            // "?pageNumber=2&pageSize=25".
            return
                await
                    RunDownloadRequest<PagedData<Contact>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnPagedContacts)),
                        "?pageNumber={0}&pageSize={1}", pageNumber, pageSize);
        }

        public async Task<Contact> SaveChanges(Contact data)
        {
            return
                await
                    RunUploadRequest<Contact>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }

        public Task<int> SetCompanyId(int companyId)
        {
            // Throws NotSupportedException; callers must not rely on SetCompanyId or GetCompanyId
            // in this class.
            throw new System.NotSupportedException();
        }

        public Task<int> GetCompanyId()
        {
            throw new System.NotSupportedException();
        }
    }
}
