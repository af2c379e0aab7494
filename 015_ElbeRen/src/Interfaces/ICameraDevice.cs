/*
 * Camera device contract: connection state, three GrabImage overloads, streaming start and stop,
 * and named parameters exposed as a Hashtable, a name list or single DeviceParameter values.
 * Subscribers receive device events through CameraEvent.
 */
using System.Collections;
namespace ElbeRen.Interfaces
{
    public interface ICameraDevice
    {
        string DeviceName
        {
            get;
            set;
        }
        bool IsConnected
        {
            get;
            set;
        }
        int SleepTime
        {
            get;
            set;
        }
        string DeviceManagerName
        {
            get;
            set;
        }
        event CameraDeviceEventHandler CameraEvent;
        
        void GrabImage();
        void GrabImage(int numberOfImages);
        void GrabImage(string aMessage);
        void Connect();
        void Disconnect();
        Hashtable GetParameterTable();
        ArrayList GetParameterNameList();
        DeviceParameter GetParameter(string aParameterName);
        bool SetParameter(DeviceParameter aParameter);
        void startStreaming();
        void stopStreaming();
        /// <summary>
        /// Any class already satisfies this through object.ToString, so declaring it adds no extra
        /// requirement.
        /// </summary>
        string ToString();
        void setstreamingStatusCallback(statusMessage aStreamingStatusCallback);
    }
}
