/*
 * One test submission whose marked identifier is LabId. It names the client, company, product,
 * service type and animal type by required ids, while the stock class, breed, staff and property
 * ids are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ValvaRex.Validation;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class TestSubmissionFull : BaseValidate
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int LabId { get; set; }
        public int ClientId { get; set; }
        public int ServiceTypeId { get; set; }
        public int CompanyId { get; set; }
        public int ProductId { get; set; }
        public int AnimalTypeId { get; set; }
        public int? StockClassId { get; set; }
        public int? BreedId { get; set; }
        /// <summary>
        /// DateReceived is required, while the started, results-sent and completed dates are
        /// nullable; ResultsSent is a separate flag that nothing here keeps in step with
        /// DateResultsSent.
        /// </summary>
        public DateTime DateReceived { get; set; }
        public DateTime? DateStarted { get; set; }
        public DateTime? DateResultsSent { get; set; }
        public DateTime? DateCompleted { get; set; }
        public string TestComments { get; set; }
        public bool ResultsSent { get; set; }
        public string InvoicingDetails { get; set; }
        public bool Priority { get; set; }
        public int AgentId { get; set; }
        public int? StaffId { get; set; }
        public int? PropertyId { get; set; }
        public bool ReadyForMarkup { get; set; }
    }
}
