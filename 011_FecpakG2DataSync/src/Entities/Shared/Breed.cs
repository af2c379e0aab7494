/*
 * Breed tied to an animal type through AnimalTypeId; SortOrder and ClientId are nullable, so a
 * breed may have no order and no client.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Breed
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsCommon { get; set; }
        public int AnimalTypeId { get; set; }
        public int? SortOrder { get; set; }
        public int? ClientId { get; set; }
    }
}
