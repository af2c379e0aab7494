/*
 * Country lookup row with a [Key] KeyId separate from the CysavelIdentifier-marked CountryId.
 */
namespace FecpakG2DataSync.Entities
{
    using System.ComponentModel.DataAnnotations;
    using FecpakG2DataSync.Helpers;

    public class CountrySync
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public int CountryId { get; set; }

        public string EnglishShortName { get; set; }

        /// <summary>
        /// Nullable, so a country may carry no sort position.
        /// </summary>
        public int? SortOrder { get; set; }
    }
}
