/*
 * Observable list of ICDRecord. CopyFrom puts a fresh set of records in place and signals one
 * Reset instead of per-item events.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class ICDRecordCollection : System.Collections.ObjectModel.ObservableCollection<ICDRecord>
    {
        public void CopyFrom(IEnumerable<ICDRecord> iCDRecords)
        {
            this.Items.Clear();
            foreach (var item in iCDRecords)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
