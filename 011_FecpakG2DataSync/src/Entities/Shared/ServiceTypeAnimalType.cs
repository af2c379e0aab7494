/*
 * Pairs a service type id with an animal type id; each pair is one row with its own Id and KeyId.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class ServiceTypeAnimalType
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public int ServiceTypeId { get; set; }
        public int AnimalTypeId { get; set; }
    }
}
