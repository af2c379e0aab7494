/*
 * Supplies three countries from a list built anew for each instance, so no data is shared between
 * instances.
 */
using ClientManagementModule.Interfaces.Resources;
using ClientManagementModule.Shared.Models.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientManagementModule.MockClientService.Resources
{
    public class CountryService : ICountryService
    {
        private List<Country> dataStore;

        public CountryService()
        {
            dataStore = new List<Country>(){
                new Shared.Models.Resources.Country{
                    Id = 164,
            IsoCode ="NZ",
            CountryName = "New Zealand"
                },
                                new Shared.Models.Resources.Country{
                    Id = 249,
            IsoCode = "GB",
            CountryName = "United Kingdom"},
                            new Shared.Models.Resources.Country{
                    Id = 13,
            IsoCode = "AU",
            CountryName = "Australia"}

            };
        }

        public async Task<IEnumerable<Country>> ReturnCountries()
        {
            // Nothing is awaited, so the method completes synchronously and hands out the stored
            // list itself; changes a caller makes to its Country objects show in later reads from
            // the same instance.
            return dataStore;
        }

        public async Task<Country> SaveChanges(Country data)
        {
            throw new NotImplementedException();
        }
    }
}
