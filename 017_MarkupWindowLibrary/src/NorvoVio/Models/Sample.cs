/*
 * A data record for one sample. It holds its identifiers and links to lab, mob, individual,
 * paddock and staff, the dates it passed through, workflow flags such as rejected, referred,
 * audited and invoiced, and result values. The constructor sets Correct to true, so a new sample
 * counts as correct until told otherwise. Every other bool starts false and every nullable starts
 * null.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Sample : BaseValidate
    {
        public Sample()
        {
            Correct = true;
        }
        public int SampleID { get; set; }        
        public string ContractNumber { get; set; }

        public int SampleTypeID { get; set; }

        public bool IsIndividual { get; set; }

        /// <summary>
        /// The nullable numbers and dates use null for "not recorded", which is distinct from zero.
        /// </summary>
        public double? SPG { get; set; }
        public int? DrenchID { get; set; }
        public DateTime? Last_Treated { get; set; }

        public DateTime? Date_Started { get; set; }
        public DateTime? Date_Completed { get; set; }

        public int LabID { get; set; }
        public int? IndividualID { get; set; }
        public int? SILID { get; set; }
        public int MobID { get; set; }
        public string SampleComments { get; set; }

        /// <summary>
        /// RejectedReason is independent of Rejected; nothing here keeps the two in step.
        /// </summary>
        public string RejectedReason { get; set; }

        public bool Rejected { get; set; }

        public bool Unwanted { get; set; }
        public bool ClientContacted { get; set; }
        public bool Audited { get; set; }

        public int? StaffID { get; set; }
        public bool usesPhoto { get; set; }
        public bool Active { get; set; }
        public bool Priority { get; set; }
        public bool Referred { get; set; }
        public bool Correct { get; set; }

        public int AgentID { get; set; }

        public double? Nematodirus { get; set; }

        public double? Strongyle { get; set; }

        public int? DrenchSmartSampleID { get; set; }
        public bool AllPhotosAdded { get; set; }
        public DateTime? AllPhotosAddedTime { get; set; }

        public DateTime? DateSampleCollected { get; set; }

        public bool Invoiced { get; set; }

        public int? YearOfBirth { get; set; }
        public int? PaddockID { get; set; }

        public int? Coccidia { get; set; }
        public int? Tapeworm { get; set; }


        /// <summary>
        /// DateOfBirth and YearOfBirth are separate fields, and neither is derived from the other.
        /// </summary>
        public System.DateTime? DateOfBirth { get; set; }
        public bool? StockPerformanceConcern { get; set; }
        public int? StockConditionID { get; set; }
        public bool? NotTreated { get; set; }
        public int? StockClassId { get; set; }

    }
}
