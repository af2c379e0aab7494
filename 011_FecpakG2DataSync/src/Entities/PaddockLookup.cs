/*
 * Paddock lookup row linking a nullable CysavelIdentifier-marked PaddockID to its name, owning
 * property id and client id.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Entities
{
    public class PaddockLookup
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int? PaddockID { get; set; }
        public virtual string PaddockName { get; set; }
        public virtual int? PropertyID { get; set; }
        public virtual int? ClientId { get; set; }
    }
}
