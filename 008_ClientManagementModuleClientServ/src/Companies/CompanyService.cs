/*
 * Lists companies, fetches one by id and saves one through the CompanyService controller; each
 * call yields null after logging when it fails.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Companies;
using ClientManagementModule.Shared.Models.Companies;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Companies
{
    public class CompanyService : BaseClientService, ICompanyService
    {
        public async Task<IEnumerable<Company>> ReturnCompanies()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<Company>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnCompanies)));
        }

        public async Task<Company> ReturnCompanyById(int id)
        {
            // The "{0}" suffix makes the id a path segment rather than a query value: id 7 gives a
            // URL ending "/7".
            return
                await
                    RunDownloadRequest<Company>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnCompanyById)),
                        "{0}", id);
        }

        public async Task<Company> SaveChanges(Company data)
        {
            // The response is deserialized as Company, so callers get the server's copy rather
            // than their own object.
            return
                await
                    RunUploadRequest<Company>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
