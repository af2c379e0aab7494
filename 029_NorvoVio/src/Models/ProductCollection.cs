/*
 * An observable list of Product objects. CopyFrom swaps in a whole new set of items and raises one
 * Reset instead of an event per product.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class ProductCollection : ObservableCollection<Product>
    {
        public void CopyFrom(IEnumerable<Product> products)
        {
            Items.Clear();
            foreach (var product in products)
            {
                Items.Add(product);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
