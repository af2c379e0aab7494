/*
 * Pairs an optional particle type id and name with an optional multiplier.
 */
namespace DalbeNia.Web.Models
{
    public class ParticleTypeMultiplier
    {
        public int? ParticleTypeId {get;set;}
        public string ParticleTypeName { get; set; }
        public double? Multipler { get; set; }
    }
}
