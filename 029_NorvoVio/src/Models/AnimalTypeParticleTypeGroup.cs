/*
 * Links an animal type to a particle type group with a multiplier. The manual-entry multiplier is
 * nullable, so it may be absent.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class AnimalTypeParticleTypeGroup : BaseValidate
    {
        public int Id { get; set; }
        public int AnimalTypeId { get; set; }
        public int ParticleTypeGroupId { get; set; }
        public double ParticleMultiplier { get; set; }
        public double? ManualEntryParticleMultiplier { get; set; }
    }
}
