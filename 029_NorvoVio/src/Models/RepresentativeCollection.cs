/*
 * An observable list of Representative objects. CopyFrom clears it, adds each source item without
 * raising events, and then notifies binders once with a Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class RepresentativeCollection : ObservableCollection<Representative>
    {
        public void CopyFrom(IEnumerable<Representative> representative)
        {
            Items.Clear();
            foreach (var Reps in representative)
            {
                Items.Add(Reps);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
