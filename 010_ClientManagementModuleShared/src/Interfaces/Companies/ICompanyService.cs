using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Companies;

namespace ClientManagementModule.Interfaces.Companies
{
    /// <summary>
    /// Companies, listed or looked up by id.
    /// </summary>
    public interface ICompanyService
    {
        Task<IEnumerable<Company>> ReturnCompanies();

        Task<Company> ReturnCompanyById(int id);
    }
}
