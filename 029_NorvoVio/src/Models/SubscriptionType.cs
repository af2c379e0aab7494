/*
 * Settable record describing a subscription type, with its country, names, optional dates, group
 * size bounds, defaults link, flags, annual test count and length in months.
 */
using System;
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SubscriptionType : BaseValidate
    {
        public int SubscriptionTypeID { get; set; }
        /// <summary>
        /// Nullable, so a type need not belong to any country.
        /// </summary>
        public int? CountryID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? SubTypeStartDate { get; set; }
        public DateTime? SubTypeEndDate { get; set; }
        /// <summary>
        /// Plain ints with no range checks in this class.
        /// </summary>
        public int MinSubsInGroup { get; set; }
        public int MaxSubsInGroup { get; set; }
        /// <summary>
        /// Same name as the key property of SubscriptionDefault.
        /// </summary>
        public int SubscriptionDefaultsID { get; set; }
        public bool Active { get; set; }
        public bool IsForCommercialClients { get; set; }
        public bool HasPortalAccess { get; set; }
        public bool HasPortalReporting { get; set; }
        public int NumberofTestsAnnually { get; set; }
        public int NumberOfMonthsSubscription { get; set; }
    }
}
