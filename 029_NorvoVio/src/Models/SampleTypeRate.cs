/*
 * A validatable rate for a sample type and agent, with a required start date and a nullable end
 * date.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SampleTypeRate : BaseValidate
    {
        public int SampleTypeRateId { get; set; }

        public int SampleTypeID { get; set; }

        public DateTime Date_From { get; set; }

        public Nullable<DateTime> Date_To { get; set; }

        public float Rate { get; set; }

        public int AgentID { get; set; }
    }
}
