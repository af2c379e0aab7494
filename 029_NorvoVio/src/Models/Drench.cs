/*
 * Drench record owned by an agent. WHPDays and ClientID are nullable, so a drench may have neither
 * a day count nor a client.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Drench : BaseValidate
    {
        public int DrenchID { get; set; }
        public string DrenchName { get; set; }
        public string ChemicalName { get; set; }
        public int? WHPDays { get; set; }
        public int? ClientID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
