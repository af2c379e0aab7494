/*
 * Links a client to a company, optionally with a service type. The constructor sets Active to
 * true, so new links start active.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ClientCompany : BaseValidate
    {
        public ClientCompany()
        {
            Active = true;
        }

        public int ClientCompanyID { get; set; }

        public int CompanyID { get; set; }

        public int ClientID { get; set; }

        public int? ServiceTypeID { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }
    }
}
