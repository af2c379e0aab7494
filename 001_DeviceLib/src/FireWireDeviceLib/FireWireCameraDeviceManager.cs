/*
 * Enumerates the FireWire cameras once, at construction, and keeps one FireWireCameraDevice per
 * node in cameraList. Each device is named after the model string read while its node is selected.
 * It also records its node index, which Connect later selects again. GetDevices returns that same
 * list.
 */
using System;
using System.Collections;

namespace FireWireDeviceLib
{
    public class FireWireCameraDeviceManager : ElbeRen.CameraDeviceManager
    {
        public FireWireCameraDeviceManager(String aName)
            : base(aName)
        {
            Init();
        }

        private void Init()
        {
            FireWireCameraDevice temp;
            int errorCode = 0;
            // first initialize library, will check for connected cameras
            FireWireAPI.w_CheckLink();

                // The w_CheckLink result is ignored, and the loop relies only on this count. Zero
                // leaves the list empty.
                int numberOfCameras = FireWireAPI.w_GetNumberCameras();
                Console.WriteLine("fire wire: " + numberOfCameras);

                // now build camera list
                for (int i = 0; i < numberOfCameras; i++)
                {
                    // The first node that fails to select ends the loop. Devices already added
                    // stay in the list.
                    errorCode = FireWireAPI.w_SelectCamera(i);
                    if (errorCode != 0)
                        break;
                    FireWireAPI.w_InitCamera();
                    temp = new FireWireCameraDevice(System.Runtime.InteropServices.Marshal.PtrToStringAnsi(FireWireAPI.w_GetModelName()));
                    temp.CameraNummer = i;
                    temp.DeviceManagerName = managerName;
                    cameraList.Add(temp);
                }
                if (errorCode != 0)
                    HandleError("FireWireCameraDeviceManager", (uint)errorCode);
    
        }
        private void HandleError(String _s,uint _err)
        {
            // Prints the code in hex, e.g. 255 as FF, then its looked-up text.
            Console.WriteLine("Error! "+_s+" "+_err.ToString("X") );
            Console.WriteLine(FireWireCameraDevice.errorHandler(_err));
        }

        public override ArrayList GetDevices()
        {
            return cameraList;
        }

    }
}
