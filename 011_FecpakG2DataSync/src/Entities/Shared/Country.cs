/*
 * Country with an English short name; SortOrder is nullable, so a country may carry no ordering
 * value.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Country
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string EnglishShortName { get; set; }
        public int? SortOrder { get; set; }
    }
}
