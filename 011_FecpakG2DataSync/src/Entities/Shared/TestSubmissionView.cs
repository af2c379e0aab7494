/*
 * Display shape of a test submission that holds names in place of the ids kept by
 * TestSubmissionFull.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class TestSubmissionView
    {
        public int LabId { get; set; }
        public string ServiceTypeName { get; set; }
        public string CompanyName { get; set; }
        public string ProductName { get; set; }
        public string AnimalTypeName { get; set; }
        public string StockClassName { get; set; }
        public string BreedName { get; set; }
        public DateTime DateReceived { get; set; }
        public string TestComments { get; set; }
        public string InvoicingDetails { get; set; }
        public bool Priority { get; set; }
        public String PropertyName { get; set; }
        /// <summary>
        /// Has no setter and is true only when LabId is zero or below, so 0 gives true and 7 gives
        /// false.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return this.LabId <= 0;
            }
        }
    }

}
