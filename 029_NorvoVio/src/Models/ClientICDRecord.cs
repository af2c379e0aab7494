/*
 * Joins a client to an ICDRecord by id. The constructor makes new instances Active by default.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ClientICDRecord : BaseValidate
    {
        public ClientICDRecord()
        {
            Active = true;
        }
        public int ClientICDRecordID { get; set; }

        public int ICDRecordId { get; set; }

        public int ClientID { get; set; }

        public bool Active { get; set; }
    }
}
