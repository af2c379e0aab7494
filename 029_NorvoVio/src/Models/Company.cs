/*
 * Company owned by an agent, with a name and an Active flag.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Company : BaseValidate
    {
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
