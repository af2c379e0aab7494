/*
 * Validator for SubscriptionType on ValidateBase. It requires a non-blank Name and Code and at
 * least one of the ForAgent and ForClient flags. The check methods are public, so a single field
 * can be rechecked without running all of ExtraValidate. The two flag checks share one combined
 * rule.
 */
using System;
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;
using ClientManagementModule.Shared.Models.Subscriptions;

namespace ClientManagementModule.Shared.Validation.Subscriptions
{
    public class ValidateSubscriptionType : ValidateBase<SubscriptionType>
    {
        public ValidateSubscriptionType(SubscriptionType data)
            : base(data)
        {
        }

        protected override void ExtraValidate()
        {
            CheckName();
            CheckCode();
            CheckForAgentForClient();
        }

        #region Code

        /// <summary>
        /// Blank or whitespace Code adds the error. Any other text removes it.
        /// </summary>
        public void CheckCode()
        {
            if (String.IsNullOrWhiteSpace(Data.Code))
            {
                Data.AddError(() => Data.Code, "Code is required");
                return;
            }
            Data.RemoveError(() => Data.Code);
        }

        #endregion Code

        #region Name

        /// <summary>
        /// Blank or whitespace Name adds the error. Any other text removes it.
        /// </summary>
        public void CheckName()
        {
            if (String.IsNullOrWhiteSpace(Data.Name))
            {
                Data.AddError(() => Data.Name, "Name is required");
                return;
            }
            Data.RemoveError(() => Data.Name);
        }

        #endregion Name

        #region ForAgent

        /// <summary>
        /// Delegates to the combined rule, so checking ForAgent also updates the ForClient error.
        /// </summary>
        public void CheckForAgent()
        {
            CheckForAgentForClient();
        }

        #endregion ForAgent

        #region ForClient

        /// <summary>
        /// Delegates to the same combined rule as CheckForAgent, so the two flags are always judged
        /// together.
        /// </summary>
        public void CheckForClient()
        {
            CheckForAgentForClient();
        }

        #endregion ForClient

        #region ForAgentForClient

        /// <summary>
        /// Both flags false puts the same message on both. Example: false/false adds two errors,
        /// and true/false or false/true removes both. This way ticking either flag clears the error
        /// on the other.
        /// </summary>
        private void CheckForAgentForClient()
        {
            if (!Data.ForAgent && !Data.ForClient)
            {
                var message = "For Agent and/or For Client must be selected";
                Data.AddError(() => Data.ForAgent, message);
                Data.AddError(() => Data.ForClient, message);
                return;
            }
            Data.RemoveError(() => Data.ForAgent);
            Data.RemoveError(() => Data.ForClient);
        }

        #endregion ForAgentForClient
    }
}
