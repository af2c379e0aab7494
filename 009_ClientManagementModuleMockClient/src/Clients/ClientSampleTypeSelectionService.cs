using System.Collections.Generic;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    /// <summary>
    /// Replaces the shared selection list with sample types, which then also affects the product
    /// and service type services that use the same static list.
    /// </summary>
    public class ClientSampleTypeSelectionService : ClientItemSelectionService
    {
        public ClientSampleTypeSelectionService()
        {
            // Ids run from 1 to 4, and only the first item starts active. Constructing this
            // service discards any list set up by another subclass.
            dataStore = new List<ItemSelectionItem>
                                                        {
                                                            new ItemSelectionItem
                                                              {
                                                                  Text = "FEC",
                                                                  Id = 1,
                                                                  Active = true
                                                              },
                                                              new ItemSelectionItem
                                                              {
                                                                  Text = "FSC",
                                                                  Id = 2,
                                                                  Active = false
                                                              },
                                                              new ItemSelectionItem
                                                              {
                                                                  Text = "PSC",
                                                                  Id = 3,
                                                                  Active = false
                                                              },
                                                              new ItemSelectionItem
                                                              {
                                                                  Text = "Fluke",
                                                                  Id = 4,
                                                                  Active = false
                                                              }
                                                        };
        }
    }
}
