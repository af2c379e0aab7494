/*
 * Carries a camera notification. The event kind is fixed at construction, and an optional
 * CameraCommand and Path can be attached to the instance afterwards.
 */
using ElbeRen;

namespace IxvoTra.Camera
{
    public class MicroscopeCameraEventArgs : NorrotraEvent
    {
        public enum EventTypes
        {
            Unknown,
            ImageCaptured,
            CameraConnected,
            CameraDisconnected,
            CameraReady,
            CameraNotFound,
            ClosedCamera,
            QueingCameraCommand,
            ImageAddedToImageList,
            SaveImageFromList,
            FinishedCameraCommand,
            CameraCouldNotConnect,
            SaveFocusStackedImage,
            CameraCouldNotConnectAtCorrectResolution,
            CameraCouldNotGrabImage,
        }

        public readonly EventTypes EventType;
        public CameraCommand CameraCommand;
        public string Path;

        public MicroscopeCameraEventArgs(EventTypes anEventType)
        {
            EventType = anEventType;
        }

        /// <summary>
        /// Always begins with the event type, then adds the command's own text and the path only
        /// when they are present. For example, CameraReady with Path a.png gives "Type: CameraReady
        /// Path: a.png".
        /// </summary>
        public override string ToString()
        {
            string s = "";
            s += "Type: " + EventType;
            if (CameraCommand != null)
            {
                s += " CameraCommand: " + CameraCommand;
            }
            if (!string.IsNullOrEmpty(Path))
            {
                s += " Path: " + Path;
            }
            return s;
        }
    }
}
