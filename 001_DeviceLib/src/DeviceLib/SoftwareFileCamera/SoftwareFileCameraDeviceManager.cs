using System.Collections;
using ElbeRen;

namespace DeviceLib.SoftwareFileCamera
{
	/// <summary>
	/// This manager will return a softwarefilecamera object if called to do so.
	/// It does not do any other status checks or addatendal configuration. 
	/// </summary>
	public class SoftwareFileCameraDeviceManager:CameraDeviceManager
	{
		public SoftwareFileCameraDeviceManager (string managerName):base(managerName)
		{
		}
	
	
		/// <summary>
		/// Each call replaces the shared list's device with a new one.
		/// </summary>
		public override ArrayList GetDevices ()
		{
			cameraList.Clear ();
			SoftwareFileCameraDevice lTempCamera = new SoftwareFileCameraDevice ("File camera");
			lTempCamera.DeviceManagerName = this.managerName;
			cameraList.Add (lTempCamera);
			return cameraList;
		}
	}
}
