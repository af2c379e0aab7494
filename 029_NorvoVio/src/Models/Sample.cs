/*
 * Sample record on the validation base. It holds identifiers, treatment and collection dates,
 * count results and status flags, and nullable members mark values that may be absent.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Sample : BaseValidate
    {
        /// <summary>
        /// Correct is the only flag set in the constructor. A new Sample starts with Correct true,
        /// while every other bool declared here starts false.
        /// </summary>
        public Sample()
        {
            Correct = true;
        }

        /// <summary>
        /// SampleID, MobID, LabID, SampleTypeID and AgentID are non-nullable ints, so unset ones
        /// read as 0 rather than null.
        /// </summary>
        public int SampleID { get; set; }
        public int MobID { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public int? DrenchID { get; set; }
        public double? SPG { get; set; }
        public int LabID { get; set; }
        public int? YearOfBirth { get; set; }
        public int SampleTypeID { get; set; }
        public bool IsIndividual { get; set; }
        public int? IndividualID { get; set; }
        public int? SILID { get; set; }
        public string SampleComments { get; set; }
        public string RejectedReason { get; set; }
        public bool Rejected { get; set; }
        public bool Unwanted { get; set; }
        public bool ClientContacted { get; set; }
        public bool Audited { get; set; }
        public bool usesPhoto { get; set; }
        public bool Active { get; set; }
        public bool Priority { get; set; }
        public bool Referred { get; set; }
        public bool Correct { get; set; }
        public int? StaffID { get; set; }
        public DateTime? Last_Treated { get; set; }
        public DateTime? Date_Started { get; set; }
        public DateTime? Date_Completed { get; set; }
        public int AgentID { get; set; }
        /// <summary>
        /// Nematodirus, Strongyle and SPG are nullable doubles, while Coccidia and Tapeworm below
        /// are nullable ints.
        /// </summary>
        public double? Nematodirus { get; set; }
        public double? Strongyle { get; set; }
        public string ContractNumber { get; set; }
        public int? DrenchSmartSampleID { get; set; }
        public bool AllPhotosAdded { get; set; }
        public DateTime? AllPhotosAddedTime { get; set; }
        public DateTime? DateSampleCollected { get; set; }
        public int? Coccidia { get; set; }
        public int? Tapeworm { get; set; }
        public bool Invoiced { get; set; }
        public int? PaddockID { get; set; }
        /// <summary>
        /// NotTreated and StockPerformanceConcern are nullable bools, so they can be null as well
        /// as true or false.
        /// </summary>
        public bool? NotTreated { get; set; }
        public bool? StockPerformanceConcern { get; set; }
        public int? StockConditionID { get; set; }
        public int? StockClassId { get; set; }
    }
}
