/*
 * A validatable representative record: contact details, company and agent IDs, and flags for
 * portal access, forced password change, test ICD parameters and active state. All of them are
 * plain properties.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Representative : BaseValidate
    {
        public int RepID { get; set; }

        public string RepName { get; set; }

        public string RepPhone { get; set; }

        public string RepMobilephone { get; set; }

        public string RepAddress { get; set; }

        public string RepEmail { get; set; }

        public int CompanyID { get; set; }

        public bool MustChangePassword { get; set; }

        public bool CanAccessPortal { get; set; }

        public bool Active { get; set; }

        public bool UseTestICDParameters { get; set; }

        public int AgentID { get; set; }
    }
}
