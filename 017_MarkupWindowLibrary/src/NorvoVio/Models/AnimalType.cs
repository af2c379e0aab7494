/*
 * A plain data record for one animal type, holding per-type EPG and SPG multipliers and display
 * options beside its ID and name, derived from BaseValidate.
 */
namespace NorvoVio.Models
{
    public class AnimalType : ValvaRex.Validation.BaseValidate
    {
        public int AnimalTypeID { get; set; }
        public string AnimalName { get; set; }

        public float EPGMultiplier { get; set; }
        public float SPGMultiplier { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }
        public int DSSampleCount { get; set; }
        public bool ShowOtherParticles { get; set; }
    }
}
