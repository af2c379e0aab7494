/*
 * Wraps one lookup-maintenance request in two overloads that differ only in the error callback;
 * the result list arrives through resultAction.
 */
using System;
using System.Collections.Generic;
using NorvoVio.Models;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads the animal types a product is used for under one agent.
    /// </summary>
    public class AnimalTypeLoader : DataLoaderBase<AnimalTypeLoader, AnimalType>
    {
        public static void LoadAnimalTypesByProductAgent(int productId, int agentId, Action<IEnumerable<AnimalType>> resultAction)
        {
            LoadAnimalTypesByProductAgent(productId, agentId, resultAction, null);
        }

        public static void LoadAnimalTypesByProductAgent(int productId, int agentId, Action<IEnumerable<AnimalType>> resultAction, Action errorAction)
        {
            // Both IDs are formatted into the query string, e.g. productId 4 and agentId 12 give
            // AnimalTypesByProductAgent/?productId=4&agentId=12.
            LoadDataRelative(string.Format("api/lookupmaintenance/AnimalTypesByProductAgent/?productId={0}&agentId={1}", productId, agentId), resultAction, errorAction);
        }
    }
}
