// Stand-in for the uEye camera .NET SDK: the list of attached cameras (uEye.Info.Camera).
// This machine has no uEye device; the driver stand-in reports one simulated camera, whose
// frames are drawn by uEye.Camera from its current size and settings.
using System.Collections.Generic;
using uEye.Defines;
using uEye.Types;

namespace uEye.Info
{
    public static class Camera
    {
        public static Status GetCameraList(out CameraInformation[] aCameraList)
        {
            aCameraList = AttachedCameras.List();
            return Status.Success;
        }
    }
}

namespace uEye
{
    /// <summary>The simulated cameras "attached" to this machine and which of them are open.</summary>
    internal static class AttachedCameras
    {
        internal const int SensorWidth = 3840;
        internal const int SensorHeight = 2748;

        private static readonly CameraInformation[] cameras =
        {
            new CameraInformation
            {
                CameraID = 1, DeviceID = 1, SensorID = 1,
                Model = "UI149xLE-C", SerialNumber = "4103000001", Status = 0
            }
        };

        private static readonly HashSet<int> openIds = new HashSet<int>();

        internal static CameraInformation[] List()
        {
            lock (openIds)
            {
                var list = (CameraInformation[])cameras.Clone();
                for (int i = 0; i < list.Length; i++)
                {
                    list[i].InUse = openIds.Contains(list[i].CameraID);
                }
                return list;
            }
        }

        /// <summary>Opens the camera with the given id (0: the first free one); null if none.</summary>
        internal static CameraInformation? Open(int aCameraId)
        {
            lock (openIds)
            {
                foreach (CameraInformation info in cameras)
                {
                    if ((aCameraId == 0 || info.CameraID == aCameraId) && !openIds.Contains(info.CameraID))
                    {
                        openIds.Add(info.CameraID);
                        return info;
                    }
                }
                return null;
            }
        }

        internal static void Close(int aCameraId)
        {
            lock (openIds)
            {
                openIds.Remove(aCameraId);
            }
        }
    }
}
