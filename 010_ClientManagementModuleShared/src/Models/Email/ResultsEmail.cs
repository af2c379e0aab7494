/*
 * Carries one results email, with its lab and client ids, To address, CC and Bcc lists, comment
 * text and named byte-array attachments, and validates its addresses. DoValidation is the entry
 * point: it chooses which private checks run, based on whether EmailTo is filled and which lists
 * hold entries. Each check records or clears one error through BaseDataError. Running DoValidation
 * again therefore updates the errors for the fields it checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Email
{
    public class ResultsEmail : BaseDataError
    {
        /// <summary>
        /// Backing store for Attachments. It stays null until the getter first runs or a value is
        /// assigned.
        /// </summary>
        private Dictionary<string, byte[]> _attachments;

        public ResultsEmail(int labId, int clientId, string emailTo, List<string> emailBcc, List<string> emailCC, string emailComments)
        {
            LabId = labId;
            ClientId = clientId;
            EmailTo = emailTo;
            EmailBcc = emailBcc;
            EmailCC = emailCC;

            EmailComments = emailComments;
        }

        public int ClientId { get; set; }

        public int LabId { get; set; }

        public string EmailTo { get; set; }

        public string EmailComments { get; set; }

        public List<string> EmailBcc { get; set; }

        public List<string> EmailCC { get; set; }

        /// <summary>
        /// The getter never returns null. If nothing was set, or null was assigned, the next read
        /// creates and keeps an empty dictionary, so callers can add entries directly.
        /// </summary>
        public Dictionary<string, byte[]> Attachments
        {
            get
            {
                if (_attachments == null)
                {
                    _attachments = new Dictionary<string, byte[]>();
                }
                return _attachments;
            }
            set
            {
                _attachments = value;
            }
        }

        /// <summary>
        /// Passes straight through to the base property, adding no behaviour of its own.
        /// </summary>
        public override Dictionary<string, string> ValidationErrors
        {
            get
            {
                return base.ValidationErrors;
            }
            set
            {
                base.ValidationErrors = value;
            }
        }

        #region Validation Rules

        /// <summary>
        /// When EmailTo is filled, only its format is checked. When it is blank, the CC list must
        /// hold at least one entry instead. Bcc and CC entries are format-checked only when their
        /// lists are non-null and non-empty. Example: EmailTo blank and CC empty gives the
        /// CC-required error, and CheckEmailCC is skipped.
        /// </summary>
        public void DoValidation()
        {
            if (!string.IsNullOrWhiteSpace(EmailTo))
            {
                CheckValidEmailTo();

            }
            else
            {
                CheckAnyEmailCC();
            }

            if (EmailBcc != null && EmailBcc.Count > 0)
            {
                CheckEmailBcc();
            }

            if (EmailCC != null && EmailCC.Count > 0)
            {
                CheckEmailCC();
            }
        }


        private void CheckEmailTo()
        {
            if (string.IsNullOrWhiteSpace(EmailTo))
            {
                AddError(() => EmailTo, "An Email is required");
                return;
            }
            RemoveError(() => EmailTo);
        }

        private void CheckValidEmailTo()
        {
            if (!TGRegularExpressions.IsValidEmail(EmailTo))
            {
                AddError(() => EmailTo, "A valid Email is required");
                return;
            }
            RemoveError(() => EmailTo);
        }

        private void CheckEmailBcc()
        {
            var fail = false;
            foreach (var email in EmailBcc)
            {
                if (!TGRegularExpressions.IsValidEmail(email))
                {
                    fail = true;
                    break;
                }
            }
            if (fail)
            {
                AddError(() => EmailBcc, "A valid Bcc Email is required");
                return;
            }
            RemoveError(() => EmailBcc);
        }

        /// <summary>
        /// Runs only when EmailTo is blank. A null or empty CC list adds the error, and any entry
        /// at all clears it, before the format check.
        /// </summary>
        private void CheckAnyEmailCC()
        {
            if (EmailCC != null && EmailCC.Any())
            {
                RemoveError(() => EmailCC);
                return;
            }
            AddError(() => EmailCC, "A bcc email is required as the client does not have an email address");
        }

        private void CheckEmailCC()
        {
            foreach (var email in EmailCC)
            {
                if (!TGRegularExpressions.IsValidEmail(email))
                {
                    AddError(() => EmailCC, "A valid CC Email is required");
                    return;
                }
                RemoveError(() => EmailCC);
            }
        }
        #endregion
    }
}
