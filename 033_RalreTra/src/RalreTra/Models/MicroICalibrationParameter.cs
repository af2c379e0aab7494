namespace RalreTra.Models
{
	/// <summary>
	/// The camera calibration search settings the lab web API sends for a device.
	/// </summary>
	public class MicroICalibrationParameter
	{
		public int CameraUEyeCalibrationSearchHeightStart { get; set; }
		public int CameraUEyeCalibrationSearchHeightEnd { get; set; }
		public int CameraUEyeCalibrationIlluminationLed { get; set; }
		public int CameraUEyeCalibrationMasterGain { get; set; }
		public int CameraUEyeCalibrationExposure { get; set; }
	}
}
