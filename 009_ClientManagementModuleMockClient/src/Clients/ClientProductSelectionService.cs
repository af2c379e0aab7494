/*
 * Fills the inherited selection service with two products, so its lookups and list calls read this
 * set instead of the empty base list.
 */
using System.Collections.Generic;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    /// <summary>
    /// Fills this instance's selection list with products.
    /// </summary>
    public class ClientProductSelectionService : ClientItemSelectionService
    {
        public ClientProductSelectionService()
        {
            // Replacing the field after the base constructor has run discards its empty list;
            // lookups copy these items out, and ids other than 1 or 2 find no match.
            dataStore = new List<ItemSelectionItem>
                                                        {
                                                            new ItemSelectionItem
                                                              {
                                                                  // Basic starts active and Hosted inactive; the base
                                                                  // SaveChanges stores nothing, so these flags never
                                                                  // change.
                                                                  Text = "Basic",
                                                                  Id = 1,
                                                                  Active = true
                                                              },
                                                              new ItemSelectionItem
                                                              {
                                                                  Text = "Hosted",
                                                                  Id = 2,
                                                                  Active = false
                                                              }
                                                        };
        }
    }
}
