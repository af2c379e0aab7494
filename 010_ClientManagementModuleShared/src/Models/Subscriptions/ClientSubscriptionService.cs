/*
 * Link record pairing a client subscription product id with a service type id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class ClientSubscriptionService : IDataClass
    {
        public int Id { get; set; }

        public int ClientSubscriptionProductId { get; set; }

        public int ServiceTypeId { get; set; }
    }
}
