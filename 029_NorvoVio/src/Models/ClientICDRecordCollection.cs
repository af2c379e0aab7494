/*
 * Observable list of ClientICDRecord. CopyFrom swaps in a full new set of items and emits one
 * Reset instead of per-item events.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class ClientICDRecordCollection : System.Collections.ObjectModel.ObservableCollection<ClientICDRecord>
    {
        public void CopyFrom(IEnumerable<ClientICDRecord> clientICDRecord)
        {
            this.Items.Clear();
            foreach (var item in clientICDRecord)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
