/*
 * Link record pairing a client subscription id with an animal type id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class ClientSubscriptionAnimalType : IDataClass
    {
        public int Id { get; set; }

        public int ClientSubscriptionId { get; set; }

        public int AnimalTypeId { get; set; }
    }
}
