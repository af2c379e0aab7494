/*
 * One technician markup point, holding a particle type, integer X and Y, and a Removed flag, tied
 * to its markup by ID.
 */
namespace DalbeNia.Web.Models
{
    public class TechnicianSampleMarkupPointShared
    {
        public int Id { get; set; }
        public int MarkupId { get; set; }
        public int ParticleTypeId { get; set; }
        public bool Removed { get; set; }
        public int TechSampleMarkupId { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
