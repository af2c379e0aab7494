/*
 * Agent row whose [Key] KeyId is separate from the CysavelIdentifier-marked Id that goes with
 * Name.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Agent entity used to sync
    /// </summary>
    public class Agent
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }
    }
}
