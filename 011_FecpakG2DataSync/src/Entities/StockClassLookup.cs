/*
 * Stock class lookup row for an animal type; its name setter raises a change notification through
 * PropertyChangedBase only when the value actually changes.
 */
using System;
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// The Stock CLass
    /// </summary>
    public class StockClassLookup : PropertyChangedBase
    {
        #region Fields

        private string stockClassName;

        #endregion Fields

        #region Properties

        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int? StockClassId { get; set; }
        public virtual int AnimalTypeID { get; set; }
        /// <summary>
        /// Can be null for "Select" or "Add new..." row
        /// </summary>
        public virtual string StockClassName
        {
            get { return this.stockClassName; }
            set
            {
                // Ordinal, case-sensitive compare made through the getter: "Ewe" to "ewe"
                // notifies, but null to null does not.
                if (!string.Equals(value, this.StockClassName))
                {
                    this.stockClassName = value;
                    // Raised after the field is written, so handlers that read StockClassName see
                    // the new value.
                    this.RaisePropertyChanged(() => this.StockClassName);
                }
            }
        }
        public virtual string StockClassDescription { get; set; }

        #endregion Properties


    }
}
