/*
 * Observable list of AnimalTypeProduct. CopyFrom replaces all contents from a sequence and
 * notifies bound views once with Reset.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class AnimalTypeProductCollection : System.Collections.ObjectModel.ObservableCollection<AnimalTypeProduct>
    {
        public void CopyFrom(IEnumerable<AnimalTypeProduct> animalTypeProducts)
        {
            // The clear runs first. A null sequence throws at the foreach and leaves the list
            // empty, with no Reset raised.
            this.Items.Clear();
            foreach (var item in animalTypeProducts)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
