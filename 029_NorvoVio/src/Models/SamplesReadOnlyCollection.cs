/*
 * An observable list of SamplesReadOnly rows, internal to its assembly. CopyFrom replaces all rows
 * and raises one Reset after the last one is added.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    class SamplesReadOnlyCollection : ObservableCollection<SamplesReadOnly>
    {
        public void CopyFrom(IEnumerable<SamplesReadOnly> sampleReadOnly)
        {
            Items.Clear();
            foreach (var SampleReadOnly in sampleReadOnly )
            {
                Items.Add(SampleReadOnly);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
