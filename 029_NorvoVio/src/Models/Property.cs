/*
 * A validatable property record: name, main contact, phone numbers, address, email, active flag
 * and owning ClientID, with no logic of its own.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Property : BaseValidate
    {
        public int PropertyID { get; set; }

        public string PropertyName { get; set; }

        public string MainContact { get; set; }

        public string PropertyPhone { get; set; }

        public string PropertyMobilephone { get; set; }

        public string PropertyAddress { get; set; }

        public string PropertyEmail { get; set; }

        public bool Active { get; set; }

        public int ClientID { get; set; }
    }
}
