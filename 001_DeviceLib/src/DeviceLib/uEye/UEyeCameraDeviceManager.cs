/*
 * Builds one UEyeCameraDevice for each camera reported by Camera.GetCameraList when the manager is
 * constructed, names each with GetUniqueCameraName, and stores its CameraInformation for a later
 * Connect. GetDevices returns that list itself.
 */
using uEye.Info;
using uEye.Types;
using uEyeCamera;
using ElbeRen;

namespace DeviceLib.uEye
{
    public class UEyeCameraDeviceManager : CameraDeviceManager
    {
        #region constructors

        public UEyeCameraDeviceManager(string managerName) : base(managerName)
        {
            CameraInformation[] cameraInformation;
            // The camera list is read only here, so cameras attached after construction do not
            // appear.
            Camera.GetCameraList(out cameraInformation);

            foreach (CameraInformation ci in cameraInformation)
            {
                string deviceName = uEyeCamera.uEyeCamera.GetUniqueCameraName(ci);
                UEyeCameraDevice ueCamDevice = new UEyeCameraDevice(deviceName);
                ueCamDevice.CamInfo = ci;
                ueCamDevice.DeviceManagerName = managerName;

                cameraList.Add(ueCamDevice);
            }
        }

        #endregion

        public override System.Collections.ArrayList GetDevices()
        {
            return cameraList;
        }
    }
}
