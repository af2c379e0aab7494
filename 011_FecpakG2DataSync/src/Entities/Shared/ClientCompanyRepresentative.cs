/*
 * Link among a company, a client and a representative, each held only as an id; it derives from
 * BaseValidate, and only KeyId is not virtual.
 */
using System.ComponentModel.DataAnnotations;
using ValvaRex.Validation;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class ClientCompanyRepresentative : BaseValidate
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int Id { get; set; }
        public virtual int CompanyId { get; set; }
        public virtual int ClientId { get; set; }
        public virtual int RepId { get; set; }
    }
}
