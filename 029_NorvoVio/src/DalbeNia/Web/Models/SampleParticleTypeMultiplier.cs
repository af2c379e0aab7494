/*
 * Groups three boolean flags for a sample; it has no logic of its own.
 */
namespace DalbeNia.Web.Models
{
    public class SampleParticleTypeMultiplier
    {
        public bool UsesSPG { get; set; }
        public bool UsesEPG { get; set; }
        public bool IsCompleted { get; set; }
    }
}
