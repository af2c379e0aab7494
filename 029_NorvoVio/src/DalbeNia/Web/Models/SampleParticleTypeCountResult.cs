namespace DalbeNia.Web.Models
{
    /// <summary>
    /// One particle type count of one sample in a report, with whether the particle type is
    /// reported as eggs (EPG) or spores/oocysts (SPG) per gram.
    /// </summary>
    public class SampleParticleTypeCountResult
    {
        public int SampleID { get; set; }
        public int ParticleTypeID { get; set; }
        public string ParticleTypeFullName { get; set; }
        public bool UsesEPG { get; set; }
        public bool UsesSPG { get; set; }
        public double ParticleCount { get; set; }
    }
}
