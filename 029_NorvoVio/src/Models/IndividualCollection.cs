/*
 * An observable list of Individual objects that can be refilled in one step, raising a single
 * Reset instead of one event per added item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class IndividualCollection : ObservableCollection<Individual>
    {
        public void CopyFrom(IEnumerable<Individual> individuals)
        {
            // If this collection itself is passed as the source, it ends up empty, because it is
            // cleared before it is enumerated.
            Items.Clear();
            foreach (var individual in individuals)
            {
                Items.Add(individual);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
