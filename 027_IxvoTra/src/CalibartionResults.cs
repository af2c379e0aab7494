/*
 * Groups the calibration results for two wells and two camera passes with a failure flag; ToString
 * joins the four results without separators.
 */
namespace IxvoTra
{
	public class CalibartionResults
	{
		public CalibrationResult Well1Res;
		public CalibrationResult Well2Res;
		public CalibrationResult CameraRes1;
		public CalibrationResult CameraRes2;
		public bool Failed;

		public override string ToString()
		{
			string retVal = "";
			retVal += "Well1Res: " + Well1Res;
			retVal += "Well2Res: " + Well2Res;
			retVal += "CameraRes1: " + CameraRes1;
			retVal += "CameraRes2: " + CameraRes2;
			return retVal;
		}
	}
}
