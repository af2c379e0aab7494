using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Interfaces.Clients
{
    /// <summary>
    /// Selectable items (products, sample types, service types) offered for a client.
    /// </summary>
    public interface IClientSelectionService
    {
        Task<ItemSelectionItem> ReturnsClientSelectionItem(int id);

        Task<IEnumerable<ItemSelectionItem>> ReturnsClientSelectionItems();

        Task<ItemSelectionItem> SaveChanges(ItemSelectionItem data);
    }
}
