/*
 * Animal type lookup row whose [Key] KeyId is separate from the CysavelIdentifier-marked
 * AnimalTypeId paired with AnimalName.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    public class AnimalTypeLookup
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int AnimalTypeId { get; set; }
        public virtual string AnimalName { get; set; }
    }
}
