using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    /// <summary>
    /// Base class for the selection lists. Each instance holds its own list, so every
    /// subclass returns the items it set up itself.
    /// </summary>
    public class ClientItemSelectionService: IClientSelectionService
    {
        protected List<ItemSelectionItem> dataStore;

        public ClientItemSelectionService()
        {
            // Each instance starts with an empty list. A subclass constructor runs
            // after this and replaces the list.
            dataStore = new List<ItemSelectionItem>();
        }

        /// <summary>
        /// Retrieves a client item by id;
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<ItemSelectionItem> ReturnsClientSelectionItem(int id)
        {
            // Returns null when the id is not found.
            return Task.Run(() => dataStore.Where(dataItem => id == dataItem.Id)
                    .Select(dataItem => new ItemSelectionItem
                    {
                        Id = dataItem.Id,
                        Text = dataItem.Text,
                        Active = dataItem.Active,
                    })
                    .FirstOrDefault());
        }
        /// <summary>
        /// Returns all the client items stored.
        /// </summary>
        /// <returns></returns>
        public Task<IEnumerable<ItemSelectionItem>> ReturnsClientSelectionItems()
        {
            return Task.Run(() => dataStore.Select(dataItem => new ItemSelectionItem
                                                                {
                                                                    Id = dataItem.Id,
                                                                    Text = dataItem.Text,
                                                                    Active = dataItem.Active,
                                                                }));
        }
        /// <summary>
        /// Saves any changes to the client items.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Task<ItemSelectionItem> SaveChanges(ItemSelectionItem data)
        {
            // Stores nothing; the item is handed back unchanged.
            return Task.Run(() => data);
        }
    }
}
