/*
 * Reads and writes one DefaultDecisionSupport record keyed by product, agent and animal type
 * through the lookup maintenance API. Loading builds a relative URL with the three IDs in its
 * query string. Updating uploads the record and hands the record the server returns to
 * resultAction. In each pair of overloads, the shorter one passes null as the error callback.
 */
using System;
using NorvoVio.Models;
using NotificationMessageModule.Data;

namespace NorvoVio.Data
{
    /// <summary>
    /// Loads and saves the default decision support text for a product, agent and animal type.
    /// </summary>
    public class DefaultDecisionSupportLoader : DataLoaderBase<DefaultDecisionSupportLoader, DefaultDecisionSupport>
    {
        public static void LoadDefaultDecisionSupport(int productId, int agentId, int animalTypeId, Action<DefaultDecisionSupport> resultAction)
        {
            LoadDefaultDecisionSupport(productId, agentId, animalTypeId, resultAction, null);
        }

        public static void LoadDefaultDecisionSupport(int productId, int agentId, int animalTypeId, Action<DefaultDecisionSupport> resultAction, Action errorAction)
        {
            // For example, IDs 3, 7 and 2 give
            // DefaultDecisionSupport/?productId=3&agentId=7&animalTypeId=2.
            LoadDataRelative(string.Format("api/lookupmaintenance/DefaultDecisionSupport/?productId={0}&agentId={1}&animalTypeId={2}", productId, agentId, animalTypeId), resultAction, errorAction);
        }

        public static void UpdateDefaultDecisionSupport(DefaultDecisionSupport decisionSupport, Action<DefaultDecisionSupport> resultAction)
        {
            UpdateDefaultDecisionSupport(decisionSupport, resultAction, null);
        }

        public static void UpdateDefaultDecisionSupport(DefaultDecisionSupport decisionSupport, Action<DefaultDecisionSupport> resultAction, Action errorAction)
        {
            // No IDs go into this URL; only the record itself is sent. The request and response
            // types are both DefaultDecisionSupport.
            UploadDataRelative<DefaultDecisionSupport, DefaultDecisionSupport>("api/lookupmaintenance/UpdateDefaultDecisionSupport/", decisionSupport, resultAction, errorAction);
        }
    }
}
