/*
 * Validator for ClientType on ValidateBase. The empty ExtraValidate means it adds no rules of its
 * own.
 */
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Shared.Validation.Clients
{
    public class ValidateClientType : ValidateBase<ClientType>
    {
        public ValidateClientType(ClientType data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
        }
    }
}
