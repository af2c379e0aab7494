/*
 * Settable record of a lab id, mob name, treatment date and status text, built on BaseValidate.
 */
using System;
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SubmissionStatus : BaseValidate
    {
        public int LabID { get; set; }
        public string MobName { get; set; }
        public DateTime TreatmentDate { get; set; }
        public string StatusText { get; set; }
    }
}
