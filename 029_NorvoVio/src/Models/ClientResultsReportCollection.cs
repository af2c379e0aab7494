/*
 * Observable list of ClientResultsReport. CopyFrom drops the old rows, adds the new ones and
 * raises one Reset notification.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class ClientResultsReportCollection : System.Collections.ObjectModel.ObservableCollection<ClientResultsReport>
    {
        public void CopyFrom(IEnumerable<ClientResultsReport> clientResultsReport)
        {
            // An empty sequence leaves the list empty and still raises the Reset.
            this.Items.Clear();
            foreach (var item in clientResultsReport)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
