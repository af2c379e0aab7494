/*
 * Observable list of AnimalType. CopyFrom clears the list, fills it from any sequence and raises
 * one Reset notification, instead of one event for each item.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class AnimalTypeCollection : System.Collections.ObjectModel.ObservableCollection<AnimalType>
    {
        public void CopyFrom(IEnumerable<AnimalType> animalTypes)
        {
            // Writing to Items directly skips per-item notifications.
            this.Items.Clear();
            foreach (var item in animalTypes)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
