/*
 * Records one marked point on a master sample as a particle type plus integer X and Y coordinates.
 */
namespace CyneRex.Models
{
    public class MasterSampleMarkup
    {
        public int MasterMarkupID { get; set; }
        public int MasterSampleID { get; set; }
        public int ParticleTypeID { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool Active { get; set; }

        /// <summary>
        /// This constructor leaves MasterMarkupID at 0, and every new markup starts Active.
        /// </summary>
        public MasterSampleMarkup(int sampleId, int particleTypeId, int x, int y)
        {
            this.MasterSampleID = sampleId;
            this.ParticleTypeID = particleTypeId;
            this.X = x;
            this.Y = y;
            this.Active = true;
        }
    }
}
