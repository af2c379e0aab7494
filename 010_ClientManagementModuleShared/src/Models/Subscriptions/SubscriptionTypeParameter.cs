/*
 * Settings for a subscription type: start date, included sample count, member-count limits and
 * term in months. Validation errors are carried through BaseDataError.
 */
using System;
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Subscriptions
{
    public class SubscriptionTypeParameter : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public int SubscriptionTypeId { get; set; }

        /// <summary>
        /// Nullable, so a parameter set may have no start date.
        /// </summary>
        public DateTime? DateFrom { get; set; }

        public int IncludedSampleCount { get; set; }

        public int MinimumMemberCount { get; set; }

        public int MaximumMemberCount { get; set; }

        public int SubscriptionTermMonths { get; set; }
    }
}
