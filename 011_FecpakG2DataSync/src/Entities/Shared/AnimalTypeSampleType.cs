/*
 * Link row pairing an animal type id with a sample type id; every property here, KeyId included,
 * is virtual.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Animal type sample type
    /// </summary>
    public class AnimalTypeSampleType
    {
        [Key]
        public virtual int KeyId { get; set; }

        [CysavelIdentifier]
        public virtual int Id { get; set; }

        public virtual int AnimalTypeId { get; set; }

        public virtual int SampleTypeId { get; set; }
    }
}
