/*
 * Reads the parameters of a subscription type and saves one parameter through the
 * SubscriptionTypeParameterService controller. Both calls use the base helpers, so failures return
 * null after logging.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Subscriptions
{
    public class SubscriptionTypeParameterService : BaseClientService, ISubscriptionTypeParameterService
    {
        public async Task<IEnumerable<SubscriptionTypeParameter>> ReturnSubscriptionTypeParameters(int subscriptionTypeId)
        {
            return
                await
                    RunDownloadRequest<IEnumerable<SubscriptionTypeParameter>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnSubscriptionTypeParameters)),
                        "?subscriptionTypeId={0}", subscriptionTypeId);
        }

        public async Task<SubscriptionTypeParameter> SaveChanges(SubscriptionTypeParameter data)
        {
            // No type arguments are given; inference from data selects the single-type upload, so
            // the reply is parsed as SubscriptionTypeParameter.
            return
                await
                    RunUploadRequest(data, MethodHelpers.GetCurrentMethod(nameof(SaveChanges)));
        }
    }
}
