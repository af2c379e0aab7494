/*
 * Observable list of ClientCompany. CopyFrom empties it, refills it from the given sequence and
 * then signals one Reset.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class ClientCompanyCollection : System.Collections.ObjectModel.ObservableCollection<ClientCompany>
    {
        public void CopyFrom(IEnumerable<ClientCompany> clientCompany)
        {
            // Items is touched directly, so per-item events are suppressed until the final Reset.
            this.Items.Clear();
            foreach (var item in clientCompany)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
