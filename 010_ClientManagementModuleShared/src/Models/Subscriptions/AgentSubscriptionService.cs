/*
 * Link record pairing an agent subscription product id with a service type id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class AgentSubscriptionService : IDataClass
    {
        public int Id { get; set; }

        public int AgentSubscriptionProductId { get; set; }

        public int ServiceTypeId { get; set; }
    }
}
