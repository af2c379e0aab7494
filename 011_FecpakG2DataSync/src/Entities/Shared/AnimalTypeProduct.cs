/*
 * Link row pairing an animal type id with a product id, with its own CysavelIdentifier-marked Id
 * kept apart from KeyId.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Sync with animal types product
    /// </summary>
    public class AnimalTypeProduct
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public int Id { get; set; }

        public int AnimalTypeId { get; set; }

        public int ProductId { get; set; }
    }
}
