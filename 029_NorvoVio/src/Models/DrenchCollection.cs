/*
 * Observable list of Drench. CopyFrom loads a new set in one pass and tells bound views with a
 * single Reset.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class DrenchCollection : System.Collections.ObjectModel.ObservableCollection<Drench>
    {
        public void CopyFrom(IEnumerable<Drench> drenches)
        {
            this.Items.Clear();
            foreach (var item in drenches)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
