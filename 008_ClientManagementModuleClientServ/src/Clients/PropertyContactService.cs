/*
 * Fetches the contacts of a property and saves a single contact via the PropertyContactService
 * controller, with null standing for any failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Clients
{
    public class PropertyContactService : BaseClientService, IPropertyContactService
    {
        public async Task<IEnumerable<PropertyContact>> ReturnPropertyContacts(int propertyId)
        {
            // propertyId is formatted into the query, e.g. 3 gives "/?propertyId=3"; a null result
            // means the request or parsing failed, not an empty list.
            return
                await
                    RunDownloadRequest<IEnumerable<PropertyContact>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnPropertyContacts)),
                        "?propertyId={0}", propertyId);
        }

        public async Task<PropertyContact> SaveChanges(PropertyContact data)
        {
            return
                await
                    RunUploadRequest<PropertyContact>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
