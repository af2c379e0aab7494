/*
 * An observable list of SampleTypeRate objects. CopyFrom refills it in one pass through Items, and
 * binders see one Reset rather than an event per rate.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class SampleTypeRateCollection : ObservableCollection<SampleTypeRate>
    {
        public void CopyFrom(IEnumerable<SampleTypeRate> sampleTypeRate)
        {
            Items.Clear();
            foreach (var SampleTypeRates in sampleTypeRate)
            {
                Items.Add(SampleTypeRates);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
