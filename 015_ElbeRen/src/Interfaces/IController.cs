/*
 * Controller contract that addresses camera devices by name for connecting, streaming, grabbing
 * images and reading or writing parameters, and keeps images in two hashtables. Streaming, grab
 * and cleanup calls return a uint.
 */
using System.Collections;

namespace ElbeRen.Interfaces
{
    public interface IController
    {
        Hashtable ImageTable
        {
            get;
        }
        Hashtable DeviceImageTable
        {
            get;
        }
        string ActiveCameraName { get; }

        uint StartStreaming(string aDeviceName);
        uint StopStreaming(string aDeviceName);
        uint GrabImage(string aDeviceName);
        uint GrabImage(string aDeviceName, int numberOfImages);
        void ConnectDevice(string aDeviceName);
        /// <summary>
        /// Takes the same CameraDeviceEventHandler delegate type that ICameraDevice.CameraEvent
        /// uses.
        /// </summary>
        void registerForCameraEvent(CameraDeviceEventHandler eventFct);
        bool isCameraConnected(string aDeviceName);
        ICameraDevice getDevice(string aDeviceName);
        void DisconnectDevice(string aDeviceName);
        ArrayList GetDeviceList();
        DeviceParameter getDeviceParameter(string aDeviceName, string aParameterName);
        /// <summary>
        /// Returns void, unlike ICameraDevice.SetParameter, which returns a bool.
        /// </summary>
        void setDeviceParameter(string aDeviceName, DeviceParameter aParameter);
        ArrayList getParameterNameList(string aDeviceName);
        uint CleanUpDevices();
        void setSoftCamDir(string inputDir);
        void ProcessingFinished();
        void addImage(string imageName);
        void removeImage(string imageName);
        /// <summary>
        /// Takes the same statusMessage delegate type as ICameraDevice.setstreamingStatusCallback.
        /// </summary>
        void setstreamingStatusCallback(statusMessage aStreamingStatusCallback);
    }
}
