/*
 * Validator for Property on ValidateBase. ExtraValidate runs five independent required-field
 * checks, and each one records or clears its own error on the data object. The checks do not
 * depend on each other, so their order affects only the order in which errors are added.
 */
using System;
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Shared.Validation.Clients
{
    public class ValidatePropertyExtension : ValidateBase<Property>
    {
        public ValidatePropertyExtension(Property data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
            CheckPropertyName();
            CheckAddress();
            CheckPostCode();
            CheckRegion();
            CheckCountryId();
        }

        /// <summary>
        /// Zero is treated as no country chosen. Any other id, including a negative one, passes and
        /// clears the error.
        /// </summary>
        private void CheckCountryId()
        {
            if (Data.CountryId == 0)
            {
                Data.AddError(() => Data.CountryId, "Country is required");
                return;
            }
            Data.RemoveError(() => Data.CountryId);
        }

        /// <summary>
        /// Null, empty or whitespace-only text fails. Example: "  " adds the error, and "Farm A"
        /// removes it.
        /// </summary>
        private void CheckPropertyName()
        {
            if (String.IsNullOrWhiteSpace(Data.PropertyName))
            {
                Data.AddError(() => Data.PropertyName, "Property Name is required");
                return;
            }
            Data.RemoveError(() => Data.PropertyName);
        }

        /// <summary>
        /// Same blank-text rule as the name. Only presence is checked, not the address format.
        /// </summary>
        private void CheckAddress()
        {

            if (String.IsNullOrWhiteSpace(Data.Address))
            {
                Data.AddError(() => Data.Address, "Address is required");
                return;
            }
            Data.RemoveError(() => Data.Address);
        }

        /// <summary>
        /// Requires non-blank text only. Length and digits are not checked, so "abc" passes.
        /// </summary>
        private void CheckPostCode()
        {
            if (String.IsNullOrWhiteSpace(Data.PostCode))
            {
                Data.AddError(() => Data.PostCode, "Post Code is required");
                return;
            }
            Data.RemoveError(() => Data.PostCode);
        }

        /// <summary>
        /// Same presence-only rule as the other text fields. A valid value removes any earlier
        /// error.
        /// </summary>
        private void CheckRegion()
        {
            if (String.IsNullOrWhiteSpace(Data.Region))
            {
                Data.AddError(() => Data.Region, "Region is required");
                return;
            }
            Data.RemoveError(() => Data.Region);
        }

    }
}
