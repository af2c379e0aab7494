/*
 * Monthly report rows for completed samples, with client, product, representative, sample type and
 * an optional result. The collection reloads the rows in one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class MonthlyReportView
    {
        /// <summary>
        /// Neither date is nullable, so a date that was never set reads as DateTime.MinValue.
        /// </summary>
        public DateTime Recieved { get; set; }

        public DateTime Completed { get; set; }

        public int CompanyID { get; set; }

        public int SampleID { get; set; }

        public int ServiceTypeID { get; set; }

        public string ClientName { get; set; }

        public string ProductName { get; set; }

        public string RepName { get; set; }

        public string SampleName { get; set; }

        public string SampleTypeName { get; set; }

        /// <summary>
        /// Nullable, so a row can exist without a numeric result.
        /// </summary>
        public Nullable<double> Result { get; set; }
    }

    public class MonthlyReportViewCollection : ObservableCollection<MonthlyReportView>
    {
        public void CopyFrom(IEnumerable<MonthlyReportView> monthlyReportViews)
        {
            // Adding through Items sends no per-row events; binders refresh once on the Reset
            // below.
            Items.Clear();
            foreach (var monthlyReportView in monthlyReportViews)
            {
                Items.Add(monthlyReportView);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
