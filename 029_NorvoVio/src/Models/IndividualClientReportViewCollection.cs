/*
 * Observable list of IndividualClientReportView. CopyFrom replaces all rows from a sequence and
 * raises a single Reset for bound grids.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class IndividualClientReportViewCollection : System.Collections.ObjectModel.ObservableCollection<IndividualClientReportView>
    {
        public void CopyFrom(IEnumerable<IndividualClientReportView> individualClientReportViews)
        {
            // Changing Items directly means no per-row events. Listeners refresh only on the Reset
            // that follows.
            this.Items.Clear();
            foreach (var item in individualClientReportViews)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
