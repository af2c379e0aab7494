/*
 * An observable list of SampleType objects. CopyFrom fills it through Items without per-item
 * events, and then one Reset tells binders to reread everything.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class SampleTypeCollection : ObservableCollection<SampleType>
    {
        public void CopyFrom(IEnumerable<SampleType> sampleType)
        {
            Items.Clear();
            foreach (var SampleTypes in sampleType)
            {
                Items.Add(SampleTypes);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
