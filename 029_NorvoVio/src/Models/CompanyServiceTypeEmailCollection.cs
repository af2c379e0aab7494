/*
 * Observable list of CompanyServiceTypeEmail. CopyFrom replaces every entry from the given
 * sequence and then raises a single Reset event.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class CompanyServiceTypeEmailCollection : System.Collections.ObjectModel.ObservableCollection<CompanyServiceTypeEmail>
    {
        public void CopyFrom(IEnumerable<CompanyServiceTypeEmail> companyServiceTypeEmails)
        {
            // Writing through Items avoids one CollectionChanged per address. Only the final Reset
            // reaches listeners.
            this.Items.Clear();
            foreach (var item in companyServiceTypeEmails)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
