/*
 * Flat report row for one sample. It holds the received date, two nullable completion times,
 * client, lab and sample ids with names, nullable EPG and SPG values, and the UsesEPG, UsesSPG and
 * Rejected flags.
 */
using System;

namespace NorvoVio.Models
{
    public class IndividualClientReportView
    {
        /// <summary>
        /// Recieved is a plain DateTime, unlike the two completion times, so it reads as
        /// DateTime.MinValue when unset.
        /// </summary>
        public DateTime Recieved { get; set; }
        public DateTime? tsCompleted { get; set; }
        public DateTime? sCompleted { get; set; }
        public int ClientID { get; set; }
        public int LabID { get; set; }
        public string ClientName { get; set; }
        public int SampleID { get; set; }
        public string SampleTypeName { get; set; }
        public string ProductName { get; set; }
        public string AnimalName { get; set; }
        public string MobName { get; set; }
        public string IndividualName { get; set; }
        public double? EPG { get; set; }
        public double? SPG { get; set; }
        public string Comments { get; set; }
        public string SILNumber { get; set; }
        public bool UsesEPG { get; set; }
        public bool UsesSPG { get; set; }
        public string SubmissionComments { get; set; }
        public bool Rejected { get; set; }
    }
}
