/*
 * Named drench; unlike the other marked identifiers in these entities, Id is nullable here, and
 * ClientId may be empty too.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Drench
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int? Id { get; set; }
        public string Name { get; set; }
        public virtual int? ClientId { get; set; }
    }
}
