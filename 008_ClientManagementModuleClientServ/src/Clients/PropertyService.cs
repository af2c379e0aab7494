/*
 * Gets the properties of a client and saves one property through the PropertyService controller,
 * returning null on any failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Clients
{
    public class PropertyService : BaseClientService, IPropertyService
    {
        public async Task<IEnumerable<Property>> ReturnClientPropertyExtensions(int clientId)
        {
            // clientId fills "?clientId={0}", so client 8 yields a URL ending "/?clientId=8"; the
            // result is null, not an empty sequence, when anything fails.
            return
                await
                    RunDownloadRequest<IEnumerable<Property>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnClientPropertyExtensions)), "?clientId={0}", clientId);
        }

        public async Task<Property> SaveChanges(Property data)
        {
            return
                await
                    RunUploadRequest<Property>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
