/*
 * Marker attribute that applies to fields only; it carries no data and does no work.
 */
using System;

namespace FecpakG2DataSync.Helpers.Attributes
{
    [AttributeUsage( AttributeTargets.Field )]
    public class InjectAttribute : Attribute
    {
        public InjectAttribute()
        { }
    }
}
