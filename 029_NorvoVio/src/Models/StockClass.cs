/*
 * Defines a stock class record tied to an animal type and agent, built on BaseValidate. It also
 * defines a lookup variant with the same fields and a bindable collection of records. The
 * collection's CopyFrom replaces all items and raises a single Reset notification.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ValvaRex.Validation;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{
    public class StockClass
        : BaseValidate
    {
        public int StockClassID { get; set; }
        public int AnimalTypeID { get; set; }
        public string StockClassName { get; set; }
        public string StockClassDescription { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// Same fields as StockClass, but StockClassID is nullable and it has no BaseValidate base, so
    /// it can stand for "no class chosen".
    /// </summary>
    public class StockClassLookup
    {
        public int? StockClassID { get; set; }
        public int AnimalTypeID { get; set; }
        public string StockClassName { get; set; }
        public string StockClassDescription { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
        public int SortOrder { get; set; }
    }
    public class StockClassCollection : ObservableCollection<StockClass>
    {
        /// <summary>
        /// Clears and refills Items without per-item events, then raises one Reset; null input
        /// throws after the clear.
        /// </summary>
        public void CopyFrom(IEnumerable<StockClass> stockClasses)
        {
            this.Items.Clear();
            foreach (var p in stockClasses)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
