/*
 * An observable list of ServiceType objects. CopyFrom clears it, adds every source item without
 * per-item events, and raises one Reset at the end.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class ServiceTypeCollection : ObservableCollection<ServiceType>
    {
        public void CopyFrom(IEnumerable<ServiceType> serviceType)
        {
            Items.Clear();
            foreach (var ServiceTypes in serviceType)
            {
                Items.Add(ServiceTypes);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
