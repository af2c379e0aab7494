/*
 * Flattened submission record for display, which joins the submission's ids, dates and flags with
 * client contact details, farm location, company, rep, service, animal, stock class, breed,
 * product and property names. It has no logic, and every property is settable.
 */
using System;
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class TestSubmissionReadOnly 
    {
        public int LabID { get; set; }
        public int ClientID { get; set; }
        public string ClientName { get; set; }
        public string ClientAddress { get; set; }
        public string ClientPhone { get; set; }
        public string FarmLocation { get; set; }
        public string CompanyName { get; set; }
        public string RepName { get; set; }
        /// <summary>
        /// RepID and PropertyID are nullable, so a submission may have no rep or property.
        /// </summary>
        public int? RepID { get; set; }
        public string ServiceName { get; set; }
        public int AnimalTypeID { get; set; }
        public string AnimalName { get; set; }
        public string StockClassName { get; set; }
        public string BreedName { get; set; }
        public string ProductName { get; set; }
        public bool IsBSR { get; set; }
        public bool ReadyForMarkup { get; set; }
        public bool IsDayOne { get; set; }
        public bool IsDrenchSmart { get; set; }
        public string TestComments { get; set; }
        public string InvoicingDetails { get; set; }
        public DateTime Date_Recieved { get; set; }
        public DateTime? Date_Started { get; set; }
        public DateTime? Date_Completed { get; set; }
        public bool ResultsSent { get; set; }
        public DateTime? DateResultsSent { get; set; }
        /// <summary>
        /// A bool here, unlike the string Priority in TestSubmissionsClient.
        /// </summary>
        public bool Priority { get; set; }
        public string PropertyName { get; set; }
        public int? PropertyID { get; set; }
        public bool Unwanted { get; set; }
    }
}
