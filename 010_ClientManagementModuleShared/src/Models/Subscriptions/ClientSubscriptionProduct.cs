/*
 * Link record pairing a client subscription id with a product id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class ClientSubscriptionProduct : IDataClass
    {
        public int Id { get; set; }

        public int ClientSubscriptionId { get; set; }

        public int ProductId { get; set; }
    }
}
