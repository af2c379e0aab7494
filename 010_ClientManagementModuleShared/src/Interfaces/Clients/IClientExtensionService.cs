using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Interfaces.Clients
{
    /// <summary>
    /// A client's account (client extension) by client id, and saving it.
    /// </summary>
    public interface IClientExtensionService
    {
        Task<Account> ReturnClientExtension(int id);

        Task<Account> SaveChanges(Account data);
    }
}
