/*
 * Link row pairing a company id with a product id, with its CysavelIdentifier-marked Id kept apart
 * from the [Key] KeyId.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Product which company provides
    /// </summary>
    public class CompanyProduct
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public int Id { get; set; }

        public int CompanyId { get; set; }

        public int ProductId { get; set; }
    }
}
