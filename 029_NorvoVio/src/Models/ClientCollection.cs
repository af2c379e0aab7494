/*
 * Observable list of Client. CopyFrom replaces its contents from any sequence and raises a single
 * Reset for bound controls.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class ClientCollection: System.Collections.ObjectModel.ObservableCollection<Client>
    {
        public void CopyFrom(IEnumerable<Client> clients)
        {
            this.Items.Clear();
            foreach (var item in clients)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
