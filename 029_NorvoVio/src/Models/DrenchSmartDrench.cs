/*
 * Named drench for an animal type and agent. IsControl and Active are independent flags.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class DrenchSmartDrench : BaseValidate
    {
        public int DrenchSmartDrenchID { get; set; }
        public string DrenchName { get; set; }
        public int AnimalTypeID { get; set; }
        public bool IsControl { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
