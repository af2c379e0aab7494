/*
 * Validator for Contact on ValidateBase. The empty ExtraValidate adds no rules beyond the base
 * class.
 */
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Contacts;

namespace ClientManagementModule.Shared.Validation.Contacts
{
    public class ValidateContact : ValidateBase<Contact>
    {
        public ValidateContact(Contact data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
        }
    }
}
