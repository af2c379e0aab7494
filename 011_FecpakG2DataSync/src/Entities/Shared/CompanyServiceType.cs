/*
 * Pairs a company with a service type by id; KeyId carries [Key], so ChecksumHelper omits it from
 * checksums.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class CompanyServiceType
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public int ServiceTypeId { get; set; }
    }
}
