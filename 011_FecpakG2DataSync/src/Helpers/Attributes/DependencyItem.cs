/*
 * Records one registration: a type, its lazily created instance, its factory and its owner.
 */
using System;

namespace FecpakG2DataSync.Helpers.Attributes
{
    public class DependencyItem
    {
        public Type ItemType { get; set; }
        public object ItemInstance { get; set; }
        public Func<object> CreateInstance { get; set; }
        public object Owner { get; set; }
    }
}
