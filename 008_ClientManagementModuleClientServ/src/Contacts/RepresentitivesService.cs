/*
 * Reads representatives (all, by company, or paged) and saves one through the
 * RepresentitivesService controller; deletion throws NotSupportedException. Reads return null on
 * failure after logging.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using LorvaTec.Shared;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.ClientService.Contacts
{
    public class RepresentitivesService : BaseClientService, IRepresentitvesService
    {
        public Task DeleteRepresentitive(int repId)
        {
            throw new System.NotSupportedException();
        }

        public async Task<IEnumerable<Representitive>> GetRepresentitives()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<Representitive>>(
                        MethodHelpers.GetCurrentMethod(nameof(GetRepresentitives)));
        }

        public async Task<PagedData<Representitive>> ReturnPagedRepresentitives(int companyId, int pageNumber, int pageSize)
        {
            // The three placeholders are filled in order, e.g. company 4, page 1 and size 20 give
            // "?companyId=4&pageNumber=1&pageSize=20".
            return
                await
                    RunDownloadRequest<PagedData<Representitive>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnPagedRepresentitives)),
                        "?companyId={0}&pageNumber={1}&pageSize={2}", companyId, pageNumber, pageSize);
        }

        public async Task<IEnumerable<Representitive>> ReturnRepresentitivesByCompany(int companyId)
        {
            return
                await
                    RunDownloadRequest<IEnumerable<Representitive>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnRepresentitivesByCompany)),
                        "?companyId={0}", companyId);
        }

        /// <summary>
        /// Type inference picks the single-type upload, so the reply is parsed as Representitive
        /// and then dropped. Because the helper catches every failure, this Task completes normally
        /// even when the save fails, and LogErrorEvent is the only signal.
        /// </summary>
        public async Task SaveChanges(Representitive rep)
        {
            await RunUploadRequest(rep, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
