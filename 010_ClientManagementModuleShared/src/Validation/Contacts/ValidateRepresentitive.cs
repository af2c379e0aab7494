/*
 * Validator for Representitive on ValidateBase. The empty ExtraValidate means it adds no rules of
 * its own.
 */
using ClientManagementModule.Shared.Models.Contacts;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Validation.Contacts
{
    public class ValidateRepresentitive : ValidateBase<Representitive>
    {
        public ValidateRepresentitive(Representitive data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {

        }

    }
}
