/*
 * Defines one invoice row, which joins lab, company, service, client, rep, product, sample count,
 * price, cost and invoicing state, plus a bindable collection of such rows. The collection
 * inherits ObservableCollection and adds a bulk CopyFrom, so a list loaded elsewhere can replace
 * its contents with a single change notification instead of one per row.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ValvaRex.Validation;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{
    public class ServiceTypeInvoiceView
    {
        public int LabID { get; set; }
        public DateTime Date_Recieved { get; set; }
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string ServiceName { get; set; }
        public int ServiceTypeID { get; set; }
        public string ClientName { get; set; }
        public string RepName { get; set; }
        public string TestType { get; set; }
        public int NumberOfSamples { get; set; }
        public double Price { get; set; }
        public double Cost { get; set; }
        public bool Invoiced { get; set; }
        public string Agent { get; set; }
        public string ProductName { get; set; } 
        public string InvoicingDetails { get; set; }
        public string TestComments { get; set; }
    }
    public class ServiceTypeInvoiceViewCollection : ObservableCollection<ServiceTypeInvoiceView>
    {
        /// <summary>
        /// Clears and refills the protected Items list directly, so no per-row events fire; the
        /// single Reset notification at the end tells bound views to reload everything at once.
        /// Null input makes the foreach throw after the list has already been cleared.
        /// </summary>
        public void CopyFrom(IEnumerable<ServiceTypeInvoiceView> serviceTypeInvoiceView)
        {
            this.Items.Clear();
            foreach (var p in serviceTypeInvoiceView)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
