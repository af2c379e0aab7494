/*
 * Ties an animal type to a product for an agent, with an Active flag. All members are plain
 * auto-properties.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class AnimalTypeProduct : BaseValidate
    {
        public int AnimalTypeProductID { get; set; }
        public int AnimalTypeID { get; set; }
        public int ProductID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
