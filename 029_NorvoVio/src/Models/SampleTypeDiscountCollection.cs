/*
 * An observable list of SampleTypeDiscount objects. CopyFrom drops the current items, appends
 * every source item, and raises a single Reset once the list is complete.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class SampleTypeDiscountCollection : ObservableCollection<SampleTypeDiscount>
    {
        public void CopyFrom(IEnumerable<SampleTypeDiscount> sampleTypeDiscount)
        {
            Items.Clear();
            foreach (var SampleTypeDiscounts in sampleTypeDiscount)
            {
                Items.Add(SampleTypeDiscounts);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
