/*
 * Defines a flattened submission row for listing, which joins ids with client, product and agent
 * names, a client email, dates, status flags and a tree key. It also defines a bindable collection
 * of such rows. Both copy methods on the collection clear and refill it, then raise one Reset
 * notification.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ValvaRex.Validation;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{
    public class TestSubmissionsClient
    {
        public int LabID { get; set; }
        public int ClientID { get; set; }
        public int ProductID { get; set; }
        /// <summary>
        /// Nullable bool, so it can be true, false or unknown.
        /// </summary>
        public bool? AwaitingRecommendation { get; set; }
        /// <summary>
        /// A string here, not the bool used by TestSubmission, so it must be converted when moving
        /// between the two.
        /// </summary>
        public string Priority { get; set; }
        public DateTime Date_Recieved { get; set; }        
        public DateTime? Date_Started { get; set; }
        public DateTime? Date_Completed { get; set; }
        public string ClientName { get; set; }
        public string ClientEmail { get; set; }
        public string ProductName { get; set; }
        public bool ResultsSent { get; set; }
        public bool ReadyForMarkup { get; set; }
        public bool AllSamplesCompleted { get; set; }
        public DateTime? DateResultsSent { get; set; }
        public string TreeKey { get; set; }
        public string AgentName { get; set; }
        public bool Unwanted { get; set; }
    }
    public class TestSubmissionClientCollection : ObservableCollection<TestSubmissionsClient>
    {
        /// <summary>
        /// Writes to Items directly to avoid per-item events, then raises one Reset; null input
        /// throws after the clear.
        /// </summary>
        public void CopyFrom(IEnumerable<TestSubmissionsClient> testSubmissionsClients)
        {
            this.Items.Clear();
            foreach (var p in testSubmissionsClients)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Has the same body as CopyFrom and gives the same result.
        /// </summary>
        public void CopyFrom2(IEnumerable<TestSubmissionsClient> testSubmissionsClients)
        {
            this.Items.Clear();
            foreach (var p in testSubmissionsClients)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
