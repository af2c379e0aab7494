/*
 * A compact sample row for lists. Priority is a string here, not a bool, and Date_Completed is the
 * only date it carries.
 */
using System;

namespace NorvoVio.Models
{
    public class SamplesReadOnlyList
    {
        public int LabID { get; set; }
        public string SampleName { get; set; }
        public int SampleID { get; set; }
        public string Priority { get; set; }
        public string SampleTypeName { get; set; }
        public bool AllPhotosAdded { get; set; }
        public Nullable<DateTime> Date_Completed { get; set; }
        public bool Rejected { get; set; }
        public bool Invoiced { get; set; }
    }
}
