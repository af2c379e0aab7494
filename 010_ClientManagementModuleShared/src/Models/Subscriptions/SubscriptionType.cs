using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    /// <summary>
    /// A kind of subscription, offered to agents, to clients or to both.
    /// </summary>
    public class SubscriptionType : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public bool ForAgent { get; set; }

        public bool ForClient { get; set; }
    }
}
