/*
 * Sample entry under a DrenchSmartDrench via DrenchSmartDrenchID, with a LabID. ParentDSSID is a
 * non-nullable int, so an unset parent reads as 0.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class DrenchSmartSample : BaseValidate
    {
        public int DrenchSmartSampleID { get; set; }
        public int DrenchSmartDrenchID { get; set; }
        public string DrenchName { get; set; }
        public bool IsLarvalCulture { get; set; }
        public bool Active { get; set; }
        public int ParentDSSID { get; set; }
        public int LabID { get; set; }
    }
}
