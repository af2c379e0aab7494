using System;
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Breed lookup that raises change notices so bound lists update when a name is edited.
    /// </summary>
    public class BreedLookup : PropertyChangedBase
    {
        private string breedName;

        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int? BreedId { get; set; }
        /// <summary>
        /// Can be null for Select or Other...
        /// </summary>
        public virtual string BreedName
        {
            get { return this.breedName; }
            set
            {
                // Ordinal comparison. The change notice fires only on a real change, so "Merino"
                // to "merino" still notifies.
                if (!string.Equals(value, this.BreedName))
                {
                    this.breedName = value;
                    this.RaisePropertyChanged(() => this.BreedName);
                }
            }
        }
        public virtual string BreedDescription { get; set; }
        public virtual int? AnimalTypeId { get; set; }
        public virtual bool? IsCommon { get; set; }
        public virtual bool? IsRecent { get; set; }
        public virtual bool? IsClientCreated { get; set; }
        public virtual int? SortOrder { get; set; }

        /// <summary>
        /// Public convenience property that can be grouped on during sync:
        /// Recent
        /// Common
        /// Yours
        /// Shared
        /// A last group for a select or add group item (with BreedName = null)
        /// </summary>
        public virtual string BreedGroup
        {
            get
            {
                // The "Other..." and "Select ..." placeholder entries belong to no group.
                if (this.BreedName == null || string.Equals(this.BreedName, "Other...", StringComparison.OrdinalIgnoreCase) || (this.BreedName.StartsWith("Select", StringComparison.OrdinalIgnoreCase) && this.BreedName.EndsWith("...", StringComparison.OrdinalIgnoreCase))) return null;
                // The first true flag wins, in the order Recent, Common, then Yours. A breed that
                // is both recent and common is shown only under Recent.
                if (this.IsRecent.HasValue)
                {
                    if (this.IsRecent.Value) return "Recent";
                }
                if (this.IsCommon.HasValue)
                {
                    if (this.IsCommon.Value) return "Common";
                }
                if (this.IsClientCreated.HasValue)
                {
                    if (this.IsClientCreated.Value) return "Yours";
                }
                // Null or false on every flag falls through to Shared.
                return "Shared";
            }
        }

        /// <summary>
        /// Order of the group given BreedGroup
        /// </summary>
        public virtual int BreedGroupOrder
        {
            get
            {
                // The "Other..." and "Select ..." placeholder entries belong to no group.
                if (this.BreedName == null || string.Equals(this.BreedName, "Other...", StringComparison.OrdinalIgnoreCase) || (this.BreedName.StartsWith("Select", StringComparison.OrdinalIgnoreCase) && this.BreedName.EndsWith("...", StringComparison.OrdinalIgnoreCase))) return 0;
                if (this.IsRecent.HasValue)
                {
                    if (this.IsRecent.Value) return 1;
                }
                if (this.IsCommon.HasValue)
                {
                    if (this.IsCommon.Value) return 2;
                }
                if (this.IsClientCreated.HasValue)
                {
                    if (this.IsClientCreated.Value) return 3;
                }
                // Order 4 pairs with the Shared group.
                return 4;
            }
        }

        /// <summary>
        /// Used for sorting the breeds to ensure this item is always first (i.e. Select or Other...) is always first.
        /// </summary>
        public virtual int SortFirstOverride { get; set; }

    }
}
