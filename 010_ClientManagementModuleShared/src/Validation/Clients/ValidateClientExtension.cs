/*
 * Validator for Account built on ValidateBase. Its ExtraValidate override is empty, so it adds no
 * rules beyond the base class.
 */
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Shared.Validation.Clients
{
    public class ValidateClientExtension : ValidateBase<Account>
    {
        public ValidateClientExtension(Account data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
            
        }
    }
}
