/*
 * Record tying a contact id to a company id, with an active flag and validation errors through
 * BaseDataError.
 */
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Contacts
{
    public class Representitive : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public int ContactId { get; set; }

        public int CompanyId { get; set; }

        public bool Active { get; set; }
       
        /// <summary>
        /// Nullable, so it may be left unset, unlike the non-nullable ContactId and CompanyId.
        /// </summary>
        public int? RepresentitiveId { get; set; }
    }
}
