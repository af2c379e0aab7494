using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Interfaces.Clients
{
    /// <summary>
    /// A client's properties, listed and saved.
    /// </summary>
    public interface IPropertyService
    {
        Task<IEnumerable<Property>> ReturnClientPropertyExtensions(int clientId);

        Task<Property> SaveChanges(Property data);
    }
}
