/*
 * Validator for SubscriptionTypeParameter on ValidateBase. The empty ExtraValidate adds no checks,
 * so counts and dates are not range-checked here.
 */
using ClientManagementModule.Shared.Models.Subscriptions;
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Validation.Subscriptions
{
    public class ValidateSubscriptionTypeParameter : ValidateBase<SubscriptionTypeParameter>
    {
        public ValidateSubscriptionTypeParameter(SubscriptionTypeParameter data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
            
        }

    }
}
