/*
 * Observable list of Company. CopyFrom rebuilds it from a sequence, and bound views see one Reset
 * rather than an event per company.
 */
using NorvoVio.Models;
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class CompanyCollection : System.Collections.ObjectModel.ObservableCollection<Company>
    {
        public void CopyFrom(IEnumerable<Company> companies)
        {
            this.Items.Clear();
            foreach (var item in companies)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
