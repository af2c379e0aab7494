/*
 * A read-only sample row with its lab ID, dates, names, EPG and SPG, drench, staff, comments and
 * rejection details. It does not derive from BaseValidate.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SamplesReadOnly
    {
        public int LabID { get; set; }
        /// <summary>
        /// Not nullable, unlike the three dates below, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Date_Recieved { get; set; }
        public bool IsIndividual { get; set; }
        public String ContractNumber { get; set; }
        public String IndividualName { get; set; }
        public String MobName { get; set; }
        public int SampleID { get; set; }
        public Nullable<DateTime> Last_Treated { get; set; }
        public Nullable<DateTime> Date_Started { get; set; }
        public Nullable<DateTime> Date_Completed { get; set; }
        public bool Priority { get; set; }
        public string SampleTypeName { get; set; }
        public Nullable<double> EPG { get; set; }
        /// <summary>
        /// SPG here is an int? while EPG is a double?. In SampleProcessOrder, SPG is a double?.
        /// </summary>
        public Nullable<int> SPG { get; set; }
        public string ProductName { get; set; }
        public string DrenchName { get; set; }
        public string StaffName { get; set; }
        public string SampleComments { get; set; }
        public bool AllPhotosAdded { get; set; }
        public bool Rejected { get; set; }
        public string RejectedReason { get; set; }
    }
}
