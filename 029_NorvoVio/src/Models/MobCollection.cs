/*
 * An observable list of Mob objects. CopyFrom replaces all of its contents and then raises a
 * single Reset notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class MobCollection : ObservableCollection<Mob>
    {
        public void CopyFrom(IEnumerable<Mob> mobs)
        {
            // If the source is null, the foreach throws after the list has already been emptied,
            // and no Reset is raised.
            Items.Clear();
            foreach (var mob in mobs)
            {
                Items.Add(mob);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
