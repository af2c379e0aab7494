/*
 * Reads and saves Account records through the ClientExtensionService controller via the base
 * download and upload helpers; both return null on failure.
 */
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Clients
{
    public class ClientExtensionService : BaseClientService, IClientExtensionService
    {
        public async Task<Account> ReturnClientExtension(int id)
        {
            // The id goes into a query string, e.g. id 12 becomes "/?id=12" after the action.
            return
                await
                    RunDownloadRequest<Account>(MethodHelpers.GetCurrentMethod(nameof(ReturnClientExtension)), "?id={0}", id);
        }

        public async Task<Account> SaveChanges(Account data)
        {
            return
                await
                    RunUploadRequest<Account>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
