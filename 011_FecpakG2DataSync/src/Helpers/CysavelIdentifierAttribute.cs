using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace FecpakG2DataSync.Helpers
{
    /// <summary>
    /// Attribute that identifies a property as the unique post syng id for the record.
    /// </summary>
    public class CysavelIdentifierAttribute : Attribute
    {
        /// <summary>
        /// Marker only; it holds no data.
        /// </summary>
        public CysavelIdentifierAttribute()
        {
        }
    }
}
