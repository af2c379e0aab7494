/*
 * Link record pairing an agent subscription id with an animal type id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class AgentSubscriptionAnimalType : IDataClass
    {
        public int Id { get; set; }

        public int AgentSubscriptionId { get; set; }

        public int AnimalTypeId { get; set; }
    }
}
