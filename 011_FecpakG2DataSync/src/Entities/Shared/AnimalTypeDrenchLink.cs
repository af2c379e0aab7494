/*
 * Pairs an animal type with a drench by their ids; KeyId carries [Key], so ChecksumHelper leaves
 * it out of checksums.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class AnimalTypeDrenchLink
    {
        [Key]
        public virtual int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int Id { get; set; }
        public virtual int AnimalTypeId { get; set; }
        public virtual int DrenchID { get; set; }
    }
}
