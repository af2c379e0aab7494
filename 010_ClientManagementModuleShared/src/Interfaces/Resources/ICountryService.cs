/*
 * Declares the async contract for countries: list them all, or save one and get a Country back
 * from the save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Resources;

namespace ClientManagementModule.Interfaces.Resources
{
    /// <summary>
    /// Countries, listed and saved.
    /// </summary>
    public interface ICountryService
    {
        Task<IEnumerable<Country>> ReturnCountries();

        Task<Country> SaveChanges(Country data);
    }
}
