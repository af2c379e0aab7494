/*
 * A data record for one photo attached to a sample through SampleID, with its URL, pixel
 * dimensions, active flag and agent.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Photo : BaseValidate
    {        
        public int PhotoID { get; set; }
        public int SampleID { get; set; }
        public string PhotoURL { get; set; }
        public bool Active { get; set; }
        public int PhotoHeight { get; set; }
        public int PhotoWidth { get; set; }
        public int AgentID { get; set; }        
    }
}
