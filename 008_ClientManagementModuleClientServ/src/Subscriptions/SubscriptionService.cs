/*
 * Reads one subscription or all of them from the SubscriptionService controller. Unlike the other
 * services here, it creates a new WebClient for each call instead of using
 * WebFactory.ReturnWebClient, and it logs its own messages. It still builds URLs with UrlBuilder
 * and returns null on any failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Subscriptions
{
    public class SubscriptionService : BaseClientService, ISubscriptionService
    {
        public async Task<Subscription> ReturnSubscription(int id)
        {
            try
            {

                // The "{0}" suffix puts the id in the path, e.g. id 9 ends the URL with "/9"; the
                // same id is repeated in the log message.
                return
                    JsonConvert.DeserializeObject<Subscription>(
                    await (new WebClient()).DownloadStringTaskAsync(UrlBuilder(MethodHelpers.GetCurrentMethod(nameof(ReturnSubscription)), "{0}", id)));
            }
            catch (Exception ex)
            {
                LogError("Cannot find the subscription with id " + id + ", reason " + ex.Message);
                return null;
            }
        }

        public async Task<IEnumerable<Subscription>> ReturnSubscriptions()
        {
            try
            {
                return
                    JsonConvert.DeserializeObject<IEnumerable<Subscription>>(
                    await (new WebClient()).DownloadStringTaskAsync(UrlBuilder(MethodHelpers.GetCurrentMethod(nameof(ReturnSubscriptions)))));
            }
            catch (Exception ex)
            {
                LogError("Error happened while getting subscriptions list, reason " + ex.Message);

                return null;
            }
        }
    }
}
