/*
 * Holds an animal type's multiplier, with an optional manual multiplier that may be null.
 */
namespace DalbeNia.Web.Models
{
    public class ParticleTypeAnimalTypeInformation
    {
        public int Id { get; set; }
        public string AnimalTypeName { get; set; }
        public double Multiplier { get; set; }
        public double? ManualMultiplier { get; set; }
    }
}
