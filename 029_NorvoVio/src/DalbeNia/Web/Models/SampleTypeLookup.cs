/*
 * Plain data holder for a sample type's id, name and two boolean flags.
 */
namespace DalbeNia.Web.Models
{
    public class SampleTypeLookup
    {
        public int SampleTypeID { get; set; }
        public string SampleTypeName { get; set; }
        public bool SplitToFECFSC { get; set; }
        public bool isLarvalCulture { get; set; }
    }
}
