/*
 * An observable list of ParticleType objects. CopyFrom clears it, adds every item from the source
 * without per-item events, and then raises one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class ParticleTypeCollection : ObservableCollection<ParticleType>
    {
        public void CopyFrom(IEnumerable<ParticleType> ParticleTypes)
        {
            // If the source is this same collection, the result is empty.
            Items.Clear();
            foreach (var ParticleType in ParticleTypes)
            {
                Items.Add(ParticleType);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
