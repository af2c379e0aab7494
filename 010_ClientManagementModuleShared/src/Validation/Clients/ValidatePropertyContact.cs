/*
 * Validator for PropertyContact on ValidateBase. Its one extra rule requires a non-blank
 * ContactRelationship, and it records the result on the data object's own error set.
 */
using System;
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Shared.Validation.Clients
{
    public class ValidatePropertyContact : ValidateBase<PropertyContact>
    {
        public ValidatePropertyContact(PropertyContact data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
            CheckContactRelationship();
        }

        /// <summary>
        /// A null, empty or whitespace-only value adds the error. Any other text removes it, so a
        /// corrected value clears an earlier failure on the next run.
        /// </summary>
        private void CheckContactRelationship()
        {
            if (String.IsNullOrWhiteSpace(Data.ContactRelationship))
            {
                Data.AddError(() => Data.ContactRelationship, "Contact Relationship is required");
                return;
            }
            Data.RemoveError(() => Data.ContactRelationship);
        }
    }
}
