/*
 * Sample type with four independent flags; nothing here stops IsFec and IsFsc from both being set,
 * or ties SplitToFecFsc to them.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class SampleType
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsFec { get; set; }
        public bool IsFsc { get; set; }
        public bool IsLarvalCulture { get; set; }
        public bool SplitToFecFsc { get; set; }
    }
}
