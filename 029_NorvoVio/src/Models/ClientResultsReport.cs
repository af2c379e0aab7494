/*
 * Row shape for client results. The dates are plain DateTime values, so an unset one reads as
 * DateTime.MinValue. EPG and SPG are nullable doubles, so a row may carry neither.
 */
using System;

namespace NorvoVio.Models
{
    class ClientResultsReport
    {
        public DateTime Completed { get; set; }
        public int LabID { get; set; }
        public int SampleID { get; set; }
        public DateTime Last_Treated { get; set; }
        public string DrenchName { get; set; }
        public string SampleName { get; set; }
        public string SampleTypeName { get; set; }
        public double? EPG { get; set; }
        public double? SPG { get; set; }
        public string RejectedReason { get; set; }
        public string Comments { get; set; }
        public bool Rejected { get; set; }
    }
}
