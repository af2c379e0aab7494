/*
 * Observable list of AnimalTypeSampleTypeParticleType. CopyFrom swaps in a new set of items and
 * raises one Reset, rather than per-item Add events.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class AnimalTypeSampleTypeParticleTypeCollection : System.Collections.ObjectModel.ObservableCollection<AnimalTypeSampleTypeParticleType>
    {
        public void CopyFrom(IEnumerable<AnimalTypeSampleTypeParticleType> animalTypeParticleTypes)
        {
            // Items is changed directly, so no event fires until the final Reset. If enumeration
            // throws part way, the list stays partly filled with no Reset.
            this.Items.Clear();
            foreach (var item in animalTypeParticleTypes)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
