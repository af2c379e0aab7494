using System;
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Mob lookup that raises change notices when the name changes, and stores the mob's last used
    /// details.
    /// </summary>
    public class MobLookup : PropertyChangedBase
    {
        #region Fields

        private string mobName;

        #endregion Fields

        #region Properties

        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int? MobId { get; set; }
        /// <summary>
        /// Can be null for "Select" or "Add new..." row
        /// </summary>
        public virtual string MobName
        {
            get { return this.mobName; }
            set
            {
                // Ordinal comparison. A change of case alone still notifies.
                if (!string.Equals(value, this.MobName))
                {
                    this.mobName = value;
                    this.RaisePropertyChanged(() => this.MobName);
                }
            }
        }
        /// <summary>
        /// The Last* values are plain, not virtual, and have no sync identifier attribute.
        /// </summary>
        public int? LastDrenchID { get; set; }
        public DateTime? LastTreated { get; set; }
        public int? LastStockClassId { get; set; }
        public int? LastBreedId { get; set; }
        /// <summary>
        /// Whether this Mob is an actual group of individuals or if it is just representing individuals only, e.g. could be a list of "breedings ewes" for a wether mob. The individuals have their own unique set of paddock, breed for example that is transposed as a snap shot over all the animals in it. 
        /// </summary>
        public virtual bool? IndividualOnly { get; set; }

        #endregion Properties


    }
}
