/*
 * Holds the outcome of a calibration: the well 1, well 2 and camera-top positions plus a success
 * flag. The constructor sets them once, and they are exposed only through read-only properties.
 * ToString formats them for the debug log, which reaches them through MeldatroEventArgs.
 */
namespace LanviZa
{
    /// <summary>
    /// Result of a system calibration.
    /// </summary>
    public class MeldatroCalibrationResult
    {
        private int positionWell1;
        public int PositionWell1 { get { return this.positionWell1; } }

        private int positionWell2;
        public int PositionWell2 { get { return this.positionWell2; } }

        private int positionCameraTop;
        public int PositionCameraTop { get { return this.positionCameraTop; } }

        private bool calibrationSuccessful;
        public bool CalibrationSuccessful { get { return this.calibrationSuccessful; } }

        public MeldatroCalibrationResult(int aPositionWell1, int aPositionWell2, int aPositionCameraTop, bool aCalibrationSuccessful)
        {
            this.positionWell1 = aPositionWell1;
            this.positionWell2 = aPositionWell2;
            this.positionCameraTop = aPositionCameraTop;
            this.calibrationSuccessful = aCalibrationSuccessful;
        }

        /// <summary>
        /// Example: new MeldatroCalibrationResult(10, 20, 30, true) gives "CalibrationSuccessful:
        /// True Well1: 10 Well2: 20 CameraTop: 30".
        /// </summary>
        public override string ToString()
        {
            string aString = "";
            aString += "CalibrationSuccessful: " + calibrationSuccessful;
            aString += " Well1: " + positionWell1;
            aString += " Well2: " + positionWell2;
            aString += " CameraTop: " + positionCameraTop;
            return aString;
        }

    }
}
