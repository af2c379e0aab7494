/*
 * Observable list of CompanyProduct. CopyFrom clears the list, refills it from the sequence and
 * notifies once with Reset.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class CompanyProductCollection : System.Collections.ObjectModel.ObservableCollection<CompanyProduct>
    {
        public void CopyFrom(IEnumerable<CompanyProduct> companyProducts)
        {
            // The clear happens before enumeration, so a failing sequence leaves the list emptied
            // or partly filled.
            this.Items.Clear();
            foreach (var item in companyProducts)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
