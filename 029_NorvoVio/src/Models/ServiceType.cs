/*
 * A validatable service type with a name, owning agent, active flag and client-portal flag.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ServiceType : BaseValidate
    {
        public int ServiceTypeID { get; set; }

        public string ServiceName { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }

        public bool ClientPortalServiceType { get; set; }
    }
}
