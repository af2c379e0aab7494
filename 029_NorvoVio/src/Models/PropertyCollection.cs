/*
 * An observable list of Property objects. CopyFrom empties it, adds every source item quietly
 * through Items, and then raises one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class PropertyCollection : ObservableCollection<Property>
    {
        public void CopyFrom(IEnumerable<Property> property)
        {
            Items.Clear();
            foreach (var Propertys in property)
            {
                Items.Add(Propertys);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
