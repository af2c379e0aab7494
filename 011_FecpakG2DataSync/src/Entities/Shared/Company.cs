/*
 * Company record whose marked identifier is CompanyId rather than Id, with its name and a required
 * AgentId.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Company
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int AgentId { get; set; }
    }
}
