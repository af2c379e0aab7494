/*
 * Link record pairing an agent subscription id with a product id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class AgentSubscriptionProduct : IDataClass
    {
        public int Id { get; set; }

        public int AgentSubscriptionId { get; set; }

        public int ProductId { get; set; }
    }
}
