/*
 * Settable record of a client's property: name, address fields, country id, primary and hosted
 * flags, owning client id and active flag. Validation errors are carried through BaseDataError,
 * and ValidatePropertyExtension fills them.
 */
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class Property : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public bool IsPrimary { get; set; }

        public bool IsHosted { get; set; }

        public string Username { get; set; }

        public int ClientId { get; set; }

        public string PropertyName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string Suburb { get; set; }

        public bool RuralDelivery { get; set; }

        public string PostCode { get; set; }

        public string Region { get; set; }

        public int CountryId { get; set; }

        /// <summary>
        /// A separate integer from Id. Nothing in this class ties the two together.
        /// </summary>
        public int PropertyId { get; set; }

        public bool Active { get; set; }
    }
}
