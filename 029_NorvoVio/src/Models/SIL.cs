/*
 * Settable record of a SIL id, number, active flag and agent id, built on BaseValidate.
 */
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SIL : BaseValidate
    {
        public int SILID { get; set; }
        public string SILNumber { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
