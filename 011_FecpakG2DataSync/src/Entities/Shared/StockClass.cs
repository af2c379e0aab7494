/*
 * Stock class with a required SortOrder, tied to a single animal type through AnimalTypeId.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class StockClass
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public int AnimalTypeId { get; set; }
    }
}
