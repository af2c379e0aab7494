/*
 * Abstract base for camera device managers that holds the manager's name and the lists of devices
 * it finds; each subclass enumerates its devices through GetDevices.
 */
using System;
using System.Collections;

namespace ElbeRen
{
    public abstract class CameraDeviceManager : Interfaces.ICameraDeviceManager
    {
        protected String managerName;
        protected ArrayList devices = new ArrayList();
        protected ArrayList cameraList = new ArrayList();

        public CameraDeviceManager(String managerName)
        {
            this.managerName = managerName;
        }

        public ArrayList CameraList
        {
            // Returns the live list, so callers that change it change the manager's own list.
            get { return this.cameraList; }
        }

        public String ManagerName
        {
            get { return this.managerName; }
        }

        public override String ToString()
        {
            String name = managerName;
            return name;
        }

        public abstract ArrayList GetDevices();
    }
}
