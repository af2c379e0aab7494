/*
 * A flat record of one sample in processing: its type, links to an individual or a mob, EPG and
 * SPG values, drench, dates, rejection, audit, priority and photo flags, and staff and product
 * names. It has no logic.
 */
using System;

namespace NorvoVio.Models
{
    public class SampleProcessOrder
    {
        public int SampleID { get; set; }
        public int SampleTypeID { get; set; }
        public bool IsIndividual { get; set; }
        /// <summary>
        /// EPG and SPG are nullable doubles, so a sample without a value holds null rather than 0.
        /// </summary>
        public Nullable<double> EPG { get; set; }
        public Nullable<double> SPG { get; set; }
        public Nullable<int> DrenchID { get; set; }
        public Nullable<DateTime> Last_Treated { get; set; }
        public Nullable<DateTime> Date_Started { get; set; }
        public Nullable<DateTime> Date_Completed { get; set; }
        public int LabID { get; set; }
        /// <summary>
        /// IndividualID and MobID are both nullable, and nothing in this class ties either of them
        /// to IsIndividual.
        /// </summary>
        public Nullable<int> IndividualID { get; set; }
        public Nullable<int> MobID { get; set; }
        public string SampleComments { get; set; }
        public bool Rejected { get; set; }
        public string RejectedReason { get; set; }
        public bool ClientContacted { get; set; }
        public bool Audited { get; set; }
        public Nullable<int> StaffID { get; set; }
        public bool usesPhoto { get; set; }
        public bool Active { get; set; }
        public bool Priority { get; set; }
        public bool Referred { get; set; }
        public string StaffName { get; set; }
        public string ProductName { get; set; }
        public int AgentID { get; set; }
        public bool AllPhotosAdded { get; set; }
    }
}
