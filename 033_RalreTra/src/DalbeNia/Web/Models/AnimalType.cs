/*
 * Plain data holder pairing a numeric animal type identifier with its display name.
 */
namespace DalbeNia.Web.Models
{
    public class AnimalType
    {
        public int AnimalTypeId { get; set; }

        public string AnimalName { get; set; }
    }
}
