/*
 * Named manager exposing its cameras as an ArrayList and through GetDevices.
 */
using System.Collections;
namespace ElbeRen.Interfaces
{
    public interface ICameraDeviceManager
    {
        ArrayList CameraList
        {
            get;
        }
        string ManagerName
        {
            get;
        }
        ArrayList GetDevices();
    }
}
