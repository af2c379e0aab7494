/*
 * Holds default prices for a subscription type: single, group and group unit prices, an optional
 * date window and an active flag.
 */
using System;
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SubscriptionDefault : BaseValidate
    {
        public int SubscriptionDefaultsID { get; set; }
        public int SubscriptionTypeID { get; set; }
        /// <summary>
        /// Both dates are nullable, so the window may be open at either end.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public double SubscriptionPrice { get; set; }
        public double SubscriptionGroupPrice { get; set; }
        public double SubscriptionGroupUnitPrice { get; set; }
        public bool Active { get; set; }
    }
}
