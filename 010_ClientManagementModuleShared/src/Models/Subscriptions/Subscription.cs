using System;
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    /// <summary>
    /// A subscription of a given type run by a managing agent; a null DateTo means open-ended.
    /// </summary>
    public class Subscription : IDataClass
    {
        public int Id { get; set; }

        public int SubscriptionTypeId { get; set; }

        public int ManagingAgentId { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public bool Active { get; set; }
    }
}
