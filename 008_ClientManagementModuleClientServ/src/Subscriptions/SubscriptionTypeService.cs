/*
 * Lists subscription types and saves one via the SubscriptionTypeService controller, through the
 * base helpers, so any failure yields null after LogErrorEvent fires.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Subscriptions
{
    public class SubscriptionTypeService : BaseClientService, ISubscriptionTypeService
    {
        public async Task<IEnumerable<SubscriptionType>> ReturnSubscriptionTypes()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<SubscriptionType>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnSubscriptionTypes)));
        }

        public async Task<SubscriptionType> SaveChanges(SubscriptionType data)
        {
            // Inference from data picks the single-type upload overload, so the server's reply is
            // parsed as SubscriptionType.
            return
                await
                    RunUploadRequest(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
