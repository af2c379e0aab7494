/*
 * Link row pairing an agent id with a company id, with its own CysavelIdentifier-marked Id kept
 * apart from the [Key] KeyId.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Agent company info
    /// </summary>
    public class AgentCompany
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public virtual int Id { get; set; }

        public virtual int AgentId { get; set; }

        public virtual int CompanyId { get; set; }
    }
}
