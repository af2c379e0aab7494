/*
 * Defines one test submission record: required client, product, animal type, company and agent
 * ids, optional stock class, service type, breed, property and resubmission ids, received,
 * started, completed and results-sent dates, and several status flags. The collection type
 * inherits ObservableCollection and adds two bulk copy methods for replacing its contents with a
 * single Reset notification.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ValvaRex.Validation;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{
    public class TestSubmission : BaseValidate
    {
        public int LabID { get; set; }
        public int ClientID { get; set; }
        public int ProductID { get; set; }
        public int AnimalTypeID { get; set; }
        /// <summary>
        /// Nullable ids here and below may be absent, while LabID, ClientID, ProductID,
        /// AnimalTypeID and CompanyID are always present as ints.
        /// </summary>
        public int? StockClassID { get; set; }
        public int CompanyID { get; set; }
        public int? ServiceTypeID { get; set; }
        public int? BreedID { get; set; }
        public DateTime Date_Recieved { get; set; }
        /// <summary>
        /// Only the received date is required; start and completion dates stay null until set.
        /// </summary>
        public DateTime? Date_Started { get; set; }
        public DateTime? Date_Completed { get; set; }
        public string TestComments { get; set; }
        public string InvoicingDetails { get; set; }
        public bool ResultsSent { get; set; }
        public bool ReadyForMarkup { get; set; }
        public DateTime? DateResultsSent { get; set; }
        public bool Priority { get; set; }
        public int AgentID { get; set; }
        public bool CreatedByClient { get; set; }
        public int? PropertyID { get; set; }
        public string PropertyName { get; set; }
        public int? ResubmitOfLabId { get; set; }
        public bool Unwanted { get; set; }
    }
    public class TestSubmissionCollection : ObservableCollection<TestSubmission>
    {
        /// <summary>
        /// Clears and refills Items directly, so no per-item events fire, then raises one Reset so
        /// bound views reload once; null input throws after the clear.
        /// </summary>
        public void CopyFrom(IEnumerable<TestSubmission> testSubmissions)
        {
            this.Items.Clear();
            foreach (var p in testSubmissions)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Has the same body as CopyFrom, so both methods leave the collection in the same state.
        /// </summary>
        public void CopyFrom2(IEnumerable<TestSubmission> testSubmissions)
        {
            this.Items.Clear();
            foreach (var p in testSubmissions)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
