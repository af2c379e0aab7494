/*
 * Gives the inherited selection service a fixed list of four sample types, set in the constructor
 * and read through the base lookups, which return copies rather than the stored items.
 */
using System.Collections.Generic;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.MockClientService.Clients
{
    /// <summary>
    /// Fills this instance's selection list with sample types.
    /// </summary>
    public class ClientSampleTypeSelectionService : ClientItemSelectionService
    {
        /// <summary>
        /// The list is an instance field, so each new service gets its own fresh set; the base
        /// SaveChanges returns its argument without storing it, so the Active flags shown here stay
        /// as written for the life of the instance.
        /// </summary>
        public ClientSampleTypeSelectionService()
        {
            // Ids run from 1 to 4, and only the first item starts active.
            dataStore = new List<ItemSelectionItem>
                                                        {
                                                            new ItemSelectionItem
                                                              {
                                                                  // A lookup for id 2 returns a new item with Text FSC
                                                                  // and Active false; asking for id 5 finds nothing,
                                                                  // since the single-item lookup uses FirstOrDefault
                                                                  // over these four entries.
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
