/*
 * Links a client, company and rep by id for an agent. The constructor sets Active to true, so new
 * rows start active.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ClientCompanyRep : BaseValidate
    {
        public ClientCompanyRep()
        {
            Active = true;
        }
        public int ClientCompanyRepID { get; set; }

        public int CompanyID { get; set; }

        public int ClientID { get; set; }

        public int RepID { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }
    }
}
