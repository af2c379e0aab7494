/*
 * Record holding the MeldatroSerial, SVNVersion and PCBNumber strings, two well stepper positions,
 * a camera offset, a CysavelID, comments and flags. Each int defaults to 0 until set.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ICDRecord : BaseValidate
    {
        public int ICDRecordId { get; set; }
        public string MeldatroSerial { get; set; }
        public string SVNVersion { get; set; }
        public string PCBNumber { get; set; }
        public int Well1StepperPosition { get; set; }
        public int Well2StepperPosition { get; set; }
        public int CameraOffset { get; set; }
        public int CysavelID { get; set; }
        public string Comments { get; set; }
        public bool RequiresHotPixelImage { get; set; }
        public bool Active { get; set; }
        public bool IsAutoCalibrated { get; set; }
    }
}
