using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Contacts
{
    /// <summary>
    /// A person: client account holders, property contacts and company representatives all point
    /// to one by ContactId.
    /// </summary>
    public class Contact : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool Active { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

        public string PhoneLandLine { get; set; }

        public string PhoneMobile { get; set; }
    }
}
