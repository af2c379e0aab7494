/*
 * Link row tying a client id to a company id with an optional service type; it inherits from
 * BaseValidate.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ValvaRex.Validation;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Company info to client relationship
    /// </summary>
    public class ClientCompany : BaseValidate
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public virtual int Id { get; set; }

        public virtual int ClientId { get; set; }

        public virtual int CompanyId { get; set; }

        /// <summary>
        /// Nullable, so a link may have no service type.
        /// </summary>
        public virtual int? ServiceTypeId { get; set; }
    }
}
