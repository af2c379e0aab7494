using System;
using System.Linq;
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Individual animal lookup that raises change notices so bound lists refresh on a rename.
    /// </summary>
    public class IndividualLookup : PropertyChangedBase
    {
        #region Fields

        private string individualName;

        #endregion Fields

        #region Properties

        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int? IndividualId { get; set; }
        /// <summary>
        /// Can be null for "Select" or "Add new..." row
        /// </summary>
        public virtual string IndividualName
        {
            get { return this.individualName; }
            set
            {
                // Ordinal comparison, so a change of case alone still notifies.
                if (!string.Equals(value, this.IndividualName))
                {
                    this.individualName = value;
                    this.RaisePropertyChanged(() => this.IndividualName);
                }
            }
        }
        /// <summary>
        /// Links the individual to its mob and can be null.
        /// </summary>
        public virtual int? MobId { get; set; }

        /// <summary>
        /// The highest year, i.e. most recent year used on an individual from this client
        /// </summary>
        public int? LastYearOfBirth { get; set; }
        #endregion Properties


    }
}
