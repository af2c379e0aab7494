/*
 * Settable record of a trainee's training sample, holding its batch, parent, rejection state,
 * optional score and test order. It inherits from BaseValidate.
 */
using System;
using ValvaRex.Validation;

namespace CyneRex.Models
{
    public class TrainingSample : BaseValidate
    {
        public int TrainingSampleID { get; set; }

        public int TraineeID { get; set; }

        public DateTime Date { get; set; }

        public int ParentID { get; set; }

        /// <summary>
        /// Nullable, so null, true and false are three distinct states.
        /// </summary>
        public bool? Rejected { get; set; }

        public int BatchID { get; set; }

        public string RejectedReason { get; set; }

        public int? Score { get; set; }

        public int StudentTestOrder { get; set; }

        public int? Coccidia { get; set; }

        public int? Tapeworm { get; set; }
    }
}
