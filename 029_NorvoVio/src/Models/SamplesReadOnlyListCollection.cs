/*
 * An observable list of SamplesReadOnlyList rows. CopyFrom clears it, adds the source rows
 * straight into Items, and then sends one Reset so binders reload the whole list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class SamplesReadOnlyListCollection : ObservableCollection<SamplesReadOnlyList>
    {
        public void CopyFrom(IEnumerable<SamplesReadOnlyList> sampleReadOnlyList)
        {
            Items.Clear();
            foreach (var SampleReadOnlyList in sampleReadOnlyList)
            {
                Items.Add(SampleReadOnlyList);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
