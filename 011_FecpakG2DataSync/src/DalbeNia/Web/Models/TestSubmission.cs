/*
 * Carries the fields of one test submission and inherits its validation from BaseValidate.
 * AnimalTypeID and IsIndividual are the only members that cannot be null; every other id, date,
 * text and flag may be left null. Every member is virtual, so a derived class can override any of
 * them.
 */
using System;
using ValvaRex.Validation;

namespace DalbeNia.Web.Models
{
    /// <summary>
    /// A test submission as posted to api/Submission/AddSubmission; the local copy builds on it.
    /// </summary>
    public class TestSubmission : BaseValidate
    {
        public virtual int AnimalTypeID { get; set; }
        public virtual int? BreedID { get; set; }
        public virtual int? ClientID { get; set; }
        public virtual int? CompanyID { get; set; }
        public virtual int? ProductID { get; set; }
        public virtual int? PropertyID { get; set; }
        public virtual int? ServiceTypeID { get; set; }
        public virtual int? StockClassID { get; set; }
        public virtual int? StockConditionID { get; set; }
        public virtual int? MobID { get; set; }
        public virtual int? IndividualID { get; set; }
        public virtual bool IsIndividual { get; set; }
        public virtual int? PaddockID { get; set; }
        /// <summary>
        /// PaddockID and Paddock are separate fields, an id and a text, and either one may be set
        /// without the other.
        /// </summary>
        public virtual string Paddock { get; set; }
        public virtual int? DrenchID { get; set; }
        public virtual int? SampleID { get; set; }
        public virtual int? EditTestId { get; set; }
        public virtual DateTime? DateSampleCollected { get; set; }
        public virtual DateTime? Last_Treated { get; set; }
        public virtual int? YearOfBirth { get; set; }
        public virtual string TestComments { get; set; }
        /// <summary>
        /// Being a bool?, this flag has three states: true, false or unset (null).
        /// </summary>
        public virtual bool? StockPerformanceConcern { get; set; }
    }
}
