/*
 * Email address attached to a company service type for an agent, with an Active flag.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class CompanyServiceTypeEmail : BaseValidate
    {
        public int CompanyServiceTypeEmailID { get; set; }
        public int CompanyServiceTypeID { get; set; }
        public string Email { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
