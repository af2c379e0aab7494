/*
 * Drench lookup row: [Key] KeyId is separate from the CysavelIdentifier-marked DrenchId, which is
 * paired with DrenchName.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    public class DrenchLookup
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int DrenchId { get; set; }
        public virtual string DrenchName { get; set; }
    }
}
