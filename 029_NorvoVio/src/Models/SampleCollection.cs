/*
 * An observable list of Sample objects, declared without an access modifier and so internal to its
 * assembly. CopyFrom refills it and raises one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    class SampleCollection : ObservableCollection<Sample>
    {
        public void CopyFrom(IEnumerable<Sample> sample)
        {
            Items.Clear();
            foreach (var Sample in sample)
            {
                Items.Add(Sample);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
