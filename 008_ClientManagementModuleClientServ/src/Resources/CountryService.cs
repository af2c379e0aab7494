/*
 * Lists countries and saves one via the CountryService controller, both through the base helpers,
 * so a failed request or unreadable reply gives null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Resources;
using ClientManagementModule.Shared.Models.Resources;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Resources
{
    public class CountryService : BaseClientService, ICountryService
    {
        public async Task<IEnumerable<Country>> ReturnCountries()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<Country>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnCountries)));
        }

        public async Task<Country> SaveChanges(Country data)
        {
            // The Country returned is the server's reply, parsed as the same type.
            return
                await
                    RunUploadRequest<Country>(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
