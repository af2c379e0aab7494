using System;
using System.Collections;

namespace ElbeRen
{
    /// <summary>
    /// A Hashtable that also keeps the reverse mapping (value to key), so constant tables can be
    /// looked up by code and by name.
    /// </summary>
    [Serializable]
    public class BidirHashtable : Hashtable
    {
        private readonly Hashtable backwardHashtable = new Hashtable();

        public BidirHashtable()
        {
        }

        /// <summary>
        /// Copies all entries of the given table.
        /// </summary>
        public BidirHashtable(IDictionary aTable)
        {
            foreach (DictionaryEntry entry in aTable)
            {
                Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// The value to key table.
        /// </summary>
        public Hashtable BackwardHashtable
        {
            get { return backwardHashtable; }
        }

        /// <summary>
        /// Returns the key stored for the value, or null.
        /// </summary>
        public object ReverseLookup(object aValue)
        {
            return backwardHashtable[aValue];
        }

        public override void Add(object key, object value)
        {
            base.Add(key, value);
            if (value != null)
            {
                backwardHashtable[value] = key;
            }
        }

        public override object this[object key]
        {
            get { return base[key]; }
            set
            {
                Remove(key);
                Add(key, value);
            }
        }

        public override void Remove(object key)
        {
            if (base.ContainsKey(key))
            {
                object value = base[key];
                if (value != null && Equals(backwardHashtable[value], key))
                {
                    backwardHashtable.Remove(value);
                }
            }
            base.Remove(key);
        }

        public override void Clear()
        {
            base.Clear();
            backwardHashtable.Clear();
        }

        public override bool ContainsValue(object value)
        {
            return value != null ? backwardHashtable.ContainsKey(value) : base.ContainsValue(null);
        }
    }
}
