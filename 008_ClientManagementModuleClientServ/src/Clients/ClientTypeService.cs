/*
 * Lists client types and saves one through the ClientTypeService controller; a failed call yields
 * null after LogErrorEvent fires.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Clients
{
    public class ClientTypeService : BaseClientService, IClientTypeService
    {
        public async Task<IEnumerable<ClientType>> ReturnClientTypes()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<ClientType>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnClientTypes)));
        }

        public async Task<ClientType> SaveChanges(ClientType data)
        {
            // Request and response are both ClientType; the returned object is the one the server
            // sends back, not the argument.
            return
                await
                    RunUploadRequest<ClientType>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
