/*
 * Named animal type record; KeyId carries [Key], so ChecksumHelper leaves it out of checksums,
 * while the marked Id is hashed.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class AnimalType
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
