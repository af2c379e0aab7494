/*
 * Pairs an animal type with a sample type for an agent. The Active flag lets a pairing be switched
 * off.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class AnimalTypeSampleType : BaseValidate
    {
        public int AnimalTypeSampleTypeID { get; set; }
        public int AnimalTypeID { get; set; }
        public int SampleTypeID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
