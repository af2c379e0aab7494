/*
 * Plain data holder for sample label values: ids, client, animal, sample, type, product, service
 * and SIL names, two flags and two optional dates.
 */
using System;

namespace DalbeNia.Web.Models
{
    public class SampleLabelData
    {
        public int LabId { get; set; }
        public int SampleId { get; set; }
        public string ClientName { get; set; }
        public string AnimalName { get; set; }
        public string SampleName { get; set; }
        public string SampleTypeName { get; set; }
        public string ProductName { get; set; }
        public bool IsIndividual { get; set; }
        public bool IsLarvalCulture { get; set; }
        /// <summary>
        /// Both dates are nullable, so a label may carry neither.
        /// </summary>
        public DateTime? PutUpDate { get; set; }
        public DateTime? TakeDownDate { get; set; }
        public string ServiceName { get; set; }
        public string SILNumber { get; set; }
    }
}
