/*
 * Wraps every DirectShow video input device found at construction in a DirectShowCameraDevice
 * tagged with this manager's name. GetDevices returns that same list, so devices plugged in later
 * never appear.
 */
using System.Collections;
namespace DirectShowDeviceLib
{
    public class DirectShowDeviceManager : ElbeRen.CameraDeviceManager
    {
        public DirectShowDeviceManager(string aName)
            : base(aName)
        {
            DirectShowLib.DsDevice[] devices = DirectShowLib.DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice);
            foreach (DirectShowLib.DsDevice device in devices)
            {
                DirectShowCameraDevice temp = new DirectShowCameraDevice(device.Name);
                temp.capDevice = device;
                temp.DeviceManagerName = managerName;
                cameraList.Add(temp);
            }
        }

        public override ArrayList GetDevices()
        {
            return cameraList;
        }

    }
}
