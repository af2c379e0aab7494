/*
 * Observable list of Breed. CopyFrom loads a whole new set of items in one go.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class BreedCollection : System.Collections.ObjectModel.ObservableCollection<Breed>
    {
        public void CopyFrom(IEnumerable<Breed> breeds)
        {
            // Clearing and filling Items directly, then raising Reset, gives bound views a single
            // refresh.
            this.Items.Clear();
            foreach (var item in breeds)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
