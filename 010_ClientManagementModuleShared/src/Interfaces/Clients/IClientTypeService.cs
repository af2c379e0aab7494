/*
 * Asynchronous access to client types: one call lists them all, the other saves one and returns
 * the saved result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Interfaces.Clients
{
    /// <summary>
    /// Client types, listed and saved.
    /// </summary>
    public interface IClientTypeService
    {
        Task<IEnumerable<ClientType>> ReturnClientTypes();

        Task<ClientType> SaveChanges(ClientType data);
    }
}
