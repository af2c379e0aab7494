using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Companies;
using ClientManagementModule.Shared.Models.Companies;

namespace ClientManagementModule.MockClientService.Companies
{
    /// <summary>
    ///     A mock implementation of the ICompanyService
    /// </summary>
    public class CompanyService : ICompanyService
    {
        /// <summary>
        /// Per-instance list that is rebuilt in every constructor and never changed by this class.
        /// </summary>
        private List<Company> DataStore;

        /// <summary>
        ///     Creates a new instance of the CompanyService.
        /// </summary>
        public CompanyService()
        {
            DataStore = new List<Company>
                        {
                            new Company {Id = 1, Name = "Cysavel Group"},
                            new Company {Id = 2, Name = "Riverbend Farms"}
                        };
        }

        /// <summary>
        ///     Returns a list of every company.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<Company>> ReturnCompanies()
        {
            // Copies are returned, so edits made by callers never reach the store.
            return Task.Run(() => DataStore.Select(company => new Company {Id = company.Id, Name = company.Name}));
        }

        /// <summary>
        ///     Retursn a company for the given company id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<Company> ReturnCompanyById(int id)
        {
            // Returns null when no company has the id; duplicate ids would make SingleOrDefault
            // throw.
            return Task.Run(
                () =>
                    DataStore.Where(company => id == company.Id)
                        .Select(company => new Company {Id = company.Id, Name = company.Name})
                        .SingleOrDefault());
        }
    }
}
