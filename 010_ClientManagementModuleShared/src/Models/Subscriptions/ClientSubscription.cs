using System;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    /// <summary>
    /// A client's membership of a subscription; a null DateTo means open-ended.
    /// </summary>
    public class ClientSubscription : IDataClass
    {
        public int Id { get; set; }

        public int ClientId { get; set; }

        public int SubscriptionId { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public bool Active { get; set; }
    }
}
