/*
 * Individual record. MobID and ClientID are nullable, so an individual need not belong to a mob or
 * a client.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Individual : BaseValidate
    {
        public int IndividualID { get; set; }
        public string IndividualName { get; set; }
        public int? MobID { get; set; }
        public int? ClientID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
