/*
 * Links an AnimalTypeSampleType row, by its id, to a particle type, with an Active flag.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class AnimalTypeSampleTypeParticleType : BaseValidate
    {
        public int AnimalTypeSampleTypeParticleTypeID { get; set; }
        public int AnimalTypeSampleTypeID { get; set; }
        public int ParticleTypeID { get; set; }
        public bool Active { get; set; }
    }
}
