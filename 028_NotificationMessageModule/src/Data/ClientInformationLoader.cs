using System;
using System.Collections.Generic;
using DalbeNia.Web.Models;

namespace NotificationMessageModule.Data
{
    /// <summary>
    /// Client lookups. The search is a POST with the criteria as the JSON body, not a GET.
    /// </summary>
    public class ClientInformationLoader : DataLoaderBase<ClientInformationLoader, ClientInformation>
    {
        public static void LoadClientInformationData(ClientSearchCriteria criteria, Action<IEnumerable<ClientInformation>> resultAction)
        {
            LoadClientInformationData(criteria, resultAction, null);
        }

        /// <summary>
        /// Performs a client search and returns the result
        /// </summary>
        /// <param name="criteria">The search criteria to search with</param>
        /// <param name="resultAction">The action to perform when the result has been returned</param>
        /// <param name="errorAction">The action to perform when an error occured</param>
        public static void LoadClientInformationData(ClientSearchCriteria criteria, Action<IEnumerable<ClientInformation>> resultAction, Action errorAction)
        {
            UploadDataRelative<IEnumerable<ClientInformation>, ClientSearchCriteria>("api/Client/returnSearchClients/", criteria, resultAction, errorAction);
        }

        /// <summary>
        /// Passes no error callback; failures only go to the web error helper.
        /// </summary>
        public static void LoadClientInformation(int clientId, Action<ClientInformation> resultAction)
        {
            LoadClientInformation(clientId, resultAction, null);
        }

        /// <summary>
        /// Fetches one client by id through a query string parameter.
        /// </summary>
        public static void LoadClientInformation(int clientId, Action<ClientInformation> resultAction, Action errorAction)
        {
            LoadDataRelative(string.Format("api/lookupmaintenance/Client/?ClientID={0}", clientId), resultAction, errorAction);
        }
    }
}
