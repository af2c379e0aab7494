/*
 * Supplies three service types to the inherited selection service, set up once per instance in the
 * constructor and read back as copies through the base class lookups.
 */
using System.Collections.Generic;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    /// <summary>
    /// Client Service type selections
    /// </summary>
    public class ClientServiceTypeSelectionService : ClientItemSelectionService
    {
        /// <summary>
        /// Creates a new instance of the ClientServiceTypeSelectionService
        /// </summary>
        public ClientServiceTypeSelectionService()
        {
            // Replaces this instance's list with the service types.
            dataStore = new List<ItemSelectionItem>
                                                        {
                                                              new ItemSelectionItem
                                                            {
                                                                // Ids 1 and 3 start active and id 2 does not, so a
                                                                // caller filtering the full list on Active sees two
                                                                // entries; because the base SaveChanges only returns
                                                                // its argument, saving an item with a changed flag
                                                                // leaves this list untouched and a following lookup
                                                                // still shows the original value.
                                                                Text = "Lamb Plan",
                                                                Id = 1,
                                                                Active = true,
                                                            },
                                                            new ItemSelectionItem
                                                            {
                                                                Text = "Beef Plan",
                                                                Id = 2,
                                                                Active = false,
                                                            },
                                                            new ItemSelectionItem
                                                            {
                                                                Text = "Chicken Plan",
                                                                Id = 3,
                                                                Active = true,
                                                            },
                                                        };
        }
    }
}
