/*
 * A validatable discount for one sample type and company from Date_From onward. Date_To is
 * nullable while Date_From is not.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SampleTypeDiscount : BaseValidate
    {
        public int SampleTypeDiscountId { get; set; }

        public int SampleTypeID { get; set; }

        public int CompanyID { get; set; }

        public DateTime Date_From { get; set; }

        public Nullable<DateTime> Date_To { get; set; }

        public float Discount { get; set; }

        public int AgentID { get; set; }
    }
}
