/*
 * Validator for ItemSelectionItem on ValidateBase. The empty ExtraValidate adds no rules beyond
 * the base class.
 */
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Shared.Validation.Clients
{
    public class ValidateItemSelection : ValidateBase<ItemSelectionItem>
    {
        public ValidateItemSelection(ItemSelectionItem data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {

        }

    }
}
