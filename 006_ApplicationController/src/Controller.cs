/*
 * Wraps camera discovery, connection, image capture and an optional background processing thread
 * behind the IController interface. The constructor reads settings, builds the table of discovered
 * devices, starts the application worker when application mode is on, and may auto-connect a
 * configured camera. Connected cameras raise events into CameraEventHappend, which copies grabbed
 * bitmaps into the shared device image table and wakes the application. In application mode, each
 * GrabImage call waits on an auto-reset event until the worker reports completion through
 * ProcessingFinished, so grabs and processing take turns. Most device calls look the camera up by
 * name in the connected-devices table, so ConnectDevice must run before them.
 */
using System;
using System.Collections;
using System.Threading;
using DeviceLib;
using ElbeRen;
using ElbeRen.Interfaces;

namespace ApplicationController
{
    public class Controller : IController
    {
        /// <summary>
        /// Status codes returned by the uint methods; every such method shown returns OK.
        /// </summary>
        private const uint OK = 0;
        private const uint NotOK = 1;

        /// <summary>
        /// Prefix for the working images made in Initialise, e.g. "scratch0" to "scratch4"; the
        /// same prefix is handed to the application.
        /// </summary>
        private const string STANDART_IMAGE_NAME = "scratch";
        private ArrayList ListOfDevices = new ArrayList();
        /// <summary>
        /// Handlers added through registerForCameraEvent, kept so that cameras connected later are
        /// subscribed too.
        /// </summary>
        private ArrayList CameraEventListners = new ArrayList();

        private bool isApplication;
        private DeviceManager aDeviceManager;

        /// <summary>
        /// Holds only cameras whose Connect succeeded, keyed by device name; TableOfDevices holds
        /// every camera found at startup.
        /// </summary>
        private BidirHashtable TableOfConnectedDevices;
        private BidirHashtable TableOfDevices;

        /// <summary>
        /// Named working images, created at startup and shared with callers through ImageTable.
        /// </summary>
        private Hashtable imageTable;
        /// <summary>
        /// One image per connected camera, keyed by device name, whose bitmap is replaced on each
        /// grab event.
        /// </summary>
        private Hashtable deviceImageTable;

        private int numberOfWorkingImages  = 5;

        private SealsApplicationController application;
        private ThreadStart applicationThreadEntryPoint;
        private Thread applicationThread;

        /// <summary>
        /// Default input directory for the software file camera, applied only when a camera is
        /// connected.
        /// </summary>
        private string softcamInputDir = "C:\\";

        private string activeCameraName;

        /// <summary>
        /// Starts true so that AutoConnectSucceded reports success when auto-connect is turned off.
        /// </summary>
        private bool autoConnectSucceded = true;

        /// <summary>
        /// Created only in application mode; it starts signalled, so the first grab needs no wait.
        /// </summary>
        private AutoResetEvent busyProcessingEvent;

        private bool showCameraEvents = true;

        /// <summary>
        /// Kept so that a callback set before a camera connects is still passed to that camera on
        /// connect.
        /// </summary>
        private statusMessage streamingStatusCallback = null;

        /// <summary>
        /// The order is required: Initialise reads isApplication, InitialiseDevices fills
        /// TableOfDevices for AutoStart, and the application must exist before AutoStart because
        /// ConnectDevice sets its ActiveCameraName in application mode.
        /// </summary>
        public Controller()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Controller started.");
            this.Initialise();
            this.InitialiseDevices();
            if (this.isApplication)
            {
                this.InitialiseApplication();
                this.SetupApplicationThread();
                this.StartApplicationThread();
            }
            this.AutoStart();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Controller setup finished.");
        }

        public Boolean ShowCameraEvents
        {
            get{return this.showCameraEvents;}
            set{this.showCameraEvents = value;}
        }

        /// <summary>
        /// Connects the configured camera, matching the setting first as a device name and then as
        /// a device manager name; the first device whose manager name matches wins.
        /// </summary>
        private void AutoStart()
        {
            // Check whether autoconnect is true
            bool connectSucceeded = false;
            bool autoConnectCamera = (bool)Settings.GetSettings().GetSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_AUTO_CONNECT_CAMERA);
            String cameraName = (String)Settings.GetSettings().GetSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_AUTO_CONNECT_CAMERA_NAME);
            if (autoConnectCamera)
            {
                // First try to look up the camera using its device name
                if (this.TableOfDevices.Contains(cameraName))
                {
                    connectSucceeded = true;
                    this.ConnectDevice(cameraName);
                }
                else
                {
                    // Otherwise, try to use the driver name
                    foreach (ICameraDevice aDevice in this.TableOfDevices.Values)
                    {
                        if (aDevice.DeviceManagerName == cameraName)
                        {
                            connectSucceeded = true;
                            ConnectDevice(aDevice.DeviceName);
                            break;
                        }
                    }
                }
                if (!connectSucceeded)
                {
                    this.autoConnectSucceded = false;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "The camera "+cameraName+" has not been found.");
                } else
                {
                    // A match is not enough: ConnectDevice sets activeCameraName only when the
                    // camera really connects, so a failed Connect (with no earlier active camera)
                    // makes isCameraConnected see null and return false.
                    if (!this.isCameraConnected(this.ActiveCameraName)) this.autoConnectSucceded = false;
                }
            }
        }

        public Boolean AutoConnectSucceded
        {
            get{return this.autoConnectSucceded;}
        }

        private void Initialise()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Initialising controller.");
            // Read before anything else because the constructor and most grab and connect paths
            // branch on this flag.
            this.isApplication = (bool)Settings.GetSettings().GetSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_IS_APPLICATION);
            this.imageTable = new Hashtable();
            this.deviceImageTable = new Hashtable();
            for (int i = 0; i < this.numberOfWorkingImages; i++)
            {
                // The loop creates numberOfWorkingImages entries, so with 5 the names are scratch0
                // through scratch4.
                this.addImage(Controller.STANDART_IMAGE_NAME + i.ToString());
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Initialising controller finished.");
        }

        public String ActiveCameraName
        {
            get{return this.activeCameraName;}
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if an image with this name already exists.
        /// </summary>
        public void addImage(string imageName)
        {
            lock (this.imageTable.SyncRoot)
            {
                Image anImage = new Image();
                anImage.Name = imageName;
                this.imageTable.Add(imageName, anImage);
            }
        }
        public void removeImage(string imageName)
        {
            lock (this.imageTable.SyncRoot)
            {
                this.imageTable.Remove(imageName);
            }
        }
        /// <summary>
        /// Unlike addImage, replaces any existing entry, so reconnecting a camera gives it a fresh
        /// Image instead of throwing.
        /// </summary>
        private void addDeviceImage(string imageName)
        {
            lock (this.deviceImageTable.SyncRoot)
            {
                Image anImage = new Image();
                anImage.Name = imageName;
                if (this.deviceImageTable.ContainsKey(imageName)) this.deviceImageTable.Remove(imageName);
                this.deviceImageTable.Add(imageName, anImage);
            }
        }
        private void removeDeviceImage(string imageName)
        {
            lock (this.deviceImageTable.SyncRoot)
            {
                this.deviceImageTable.Remove(imageName);
            }
        }

        /// <summary>
        /// Links the application back to this controller so its worker can call ProcessingFinished
        /// and read the image tables.
        /// </summary>
        private void InitialiseApplication()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Initialising application.");
            this.application = new SealsApplicationController();
            this.busyProcessingEvent = new AutoResetEvent(true);
            this.application.ParentController = this;
            this.application.Standart_Image_Name = Controller.STANDART_IMAGE_NAME;
            this.application.Active = true;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Initialising application finished.");
        }

        private void SetupApplicationThread()
        {
            this.applicationThreadEntryPoint = new ThreadStart(this.application.WorkerThread);
            this.applicationThread = new Thread(this.applicationThreadEntryPoint);
            this.applicationThread.Name = "Application";
        }

        /// <summary>
        /// A Thread object cannot be started again once it has stopped, so a stopped thread is
        /// rebuilt first; a running thread is left alone.
        /// </summary>
        private void StartApplicationThread()
        {
            if (!this.applicationThread.IsAlive)
            {
                if (this.applicationThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    this.SetupApplicationThread();
                }
                this.applicationThread.Start();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Application thread started.");
            }
        }

        /// <summary>
        /// Clears Active first so CameraEventHappend stops calling ProcessNow, then asks the worker
        /// to stop and blocks in Join until it exits.
        /// </summary>
        private void StopApplicationThread()
        {
            if (this.applicationThread.IsAlive)
            {
                this.application.Active = false;
                this.application.StopNow();
                this.applicationThread.Join();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Application thread stopped.");
            }
        }

        /// <summary>
        /// Builds TableOfDevices from the device manager's list and creates an empty connected
        /// table; with no devices, both tables are empty and AutoStart finds nothing.
        /// </summary>
        private void InitialiseDevices()
        {
            this.aDeviceManager = new DeviceManager();
            this.aDeviceManager.UEyeEnable = true;
            this.ListOfDevices = this.aDeviceManager.GetDevices();
            this.TableOfDevices = new BidirHashtable();
            if (this.ListOfDevices.Count == 0)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS,"No imaging device found");
            }
            else
            {
                foreach (ICameraDevice aDevice in this.ListOfDevices)
                {
                    String deviceName = aDevice.DeviceName;
                    this.TableOfDevices.Add(deviceName, aDevice);
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS,"Found: " + deviceName);
                }
            }
            this.TableOfConnectedDevices = new BidirHashtable();
         }

        /// <summary>
        /// Disconnects every camera still connected, empties the connected table and, in
        /// application mode, stops and joins the worker thread.
        /// </summary>
        public uint CleanUpDevices()
        {
            // Disconnect all connected devices.
            foreach (ICameraDevice aConnectedDevice in this.TableOfConnectedDevices.Values)
            {
                if (aConnectedDevice.IsConnected)
                {
                    aConnectedDevice.Disconnect();
                }
            }
            this.TableOfConnectedDevices.Clear();
            if (this.isApplication)
            {
                this.StopApplicationThread();
            }
            return Controller.OK;
        }

        /// <summary>
        /// The lock covers only reading the field; callers get the live table and should lock its
        /// SyncRoot, as addImage does, while changing it.
        /// </summary>
        public Hashtable ImageTable
        {
            get
            {
                lock(this)
                {
                    return this.imageTable;
                }
            }
        }

        public Hashtable DeviceImageTable
        {
            get
            {
                lock(this)
                {
                    return this.deviceImageTable;
                }
            }
        }


        /// <summary>
        /// The device name must already be in the connected table.
        /// </summary>
        public uint StartStreaming(string aDeviceName)
        {
                ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
                aDevice.startStreaming();
                return Controller.OK;
        }

        public uint StopStreaming(string aDeviceName)
        {
              ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
              aDevice.stopStreaming();
              return Controller.OK;
        }

        /// <summary>
        /// In application mode, blocks until the event is signalled; the auto-reset event lets one
        /// grab through, then the next waits until ProcessingFinished is called after the worker
        /// handles the image.
        /// </summary>
        public uint GrabImage(string aDeviceName)
        {
            if (this.isApplication) {this.busyProcessingEvent.WaitOne();}
            // A null name still passes through the wait but grabs nothing.
            if (aDeviceName != null)
            {
                ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
                aDevice.GrabImage();
            }
            return Controller.OK;
        }

        /// <summary>
        /// In application mode, grabs one at a time so each image is processed before the next;
        /// e.g. 3 images means three waits, the first passing at once when the event starts
        /// signalled. Otherwise the device grabs all of them in one call.
        /// </summary>
        public uint GrabImage(string aDeviceName, int numberOfImages)
        {
            if (this.isApplication)
            {
                for (int i=0; i<numberOfImages; i++)
                {                
                    this.GrabImage(aDeviceName);
                }
            } else
            {
                ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
                aDevice.GrabImage(numberOfImages);
            }
            return Controller.OK;
        }

        /// <summary>
        /// Takes effect only for cameras connected after this call, since updateInputDir runs
        /// during connect.
        /// </summary>
        public void setSoftCamDir(string anInputDir)
        {
            this.softcamInputDir = anInputDir;
        }

        /// <summary>
        /// The exact type check means only SoftwareFileCameraDevice itself gets the directory, not
        /// subclasses of it.
        /// </summary>
        private void updateInputDir(ICameraDevice aDevice)
        {
            if (aDevice.GetType() == typeof(DeviceLib.SoftwareFileCamera.SoftwareFileCameraDevice))
            {
                ((DeviceLib.SoftwareFileCamera.SoftwareFileCameraDevice) aDevice).InputDir = this.softcamInputDir;
            }
        }

        /// <summary>
        /// Looks up a discovered camera, wires up event handlers, connects it, creates its device
        /// image and, if it connected, records it as connected and active.
        /// </summary>
        public void ConnectDevice(string aDeviceName)
        {
            if (aDeviceName == null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Connected imaging device error, not present.");
            }
            else
            {
                // First look up the camera
                ICameraDevice aCamera = (ICameraDevice)TableOfDevices[aDeviceName];
                
                aCamera.SleepTime = 1;

                // Set the camera to use the current input directory
                this.updateInputDir(aCamera);

                // Remove the callback before adding it, so that it is
                // never registered twice.
                aCamera.CameraEvent -= new CameraDeviceEventHandler(this.CameraEventHappend);
                // Removing a delegate for the same target and method before adding it keeps
                // CameraEventHappend subscribed at most once, even across reconnects.
                aCamera.CameraEvent += new CameraDeviceEventHandler(this.CameraEventHappend);

                // Subscribes the handlers registered earlier through registerForCameraEvent, with
                // the same remove-then-add step against duplicates.
                foreach (CameraDeviceEventHandler eventFcts in this.CameraEventListners)
                {
                    aCamera.CameraEvent -= eventFcts;
                    aCamera.CameraEvent += eventFcts;
                }
                aCamera.Connect();

                // Always add the device's image: for application and non-application
                if (this.isApplication){this.application.ActiveCameraName = aDeviceName;}
                // Created even when Connect fails, so a device image exists for every attempted
                // camera.
                this.addDeviceImage(aCamera.DeviceName);

                // Now see if the device has connected
                if (aCamera.IsConnected)
                {
                    // Only a camera that reports IsConnected enters the connected table and
                    // becomes the active camera; on failure activeCameraName keeps its previous
                    // value.
                    this.TableOfConnectedDevices.Add(aCamera.DeviceName, aCamera);
                    this.activeCameraName = aDeviceName;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Connected imaging device: " + aDeviceName + ".");
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Imaging device: " + aDeviceName + " was not able to be connected.");
                }
                // Passes the stored streaming status callback only when the active camera's device
                // manager name equals this exact string.
                if (this.activeCameraName != null && this.TableOfConnectedDevices.Contains(this.activeCameraName) && ((ICameraDevice)this.TableOfConnectedDevices[this.activeCameraName]).DeviceManagerName == "LumeneraEtherNetDeviceManager")
                   ((ICameraDevice)this.TableOfConnectedDevices[this.activeCameraName]).setstreamingStatusCallback(this.streamingStatusCallback);
            }
        }

        /**
         * Pass in the aMediaTypeIndex to connect to when dealing with a DirectShowCameraDevice.
         */
        public void ConnectDirectXDevice(string aDeviceName, int aMediaTypeIndex)
        {
            // Same steps as ConnectDevice except the connect call, which takes the media type
            // index for DirectShow devices.
            if (aDeviceName == null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Connected imaging device error, not present.");
            }
            else
            {
                // First look up the camera
                ICameraDevice aCamera = (ICameraDevice)TableOfDevices[aDeviceName];
                
                aCamera.SleepTime = 1;

                // Set the camera to use the current input directory
                this.updateInputDir(aCamera);

                // Remove the callback before adding it, so that it is
                // never registered twice.
                aCamera.CameraEvent -= new CameraDeviceEventHandler(this.CameraEventHappend);
                aCamera.CameraEvent += new CameraDeviceEventHandler(this.CameraEventHappend);

                foreach (CameraDeviceEventHandler eventFcts in this.CameraEventListners)
                {
                    aCamera.CameraEvent -= eventFcts;
                    aCamera.CameraEvent += eventFcts;
                }

                // Connect the device with the selected media type
				if(aCamera is DirectShowDeviceLib.DirectShowCameraDevice) {
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Connecting DirectShowCameraDevice: " + aDeviceName + " with aMediaTypeIndex: " + aMediaTypeIndex);
                	((DirectShowDeviceLib.DirectShowCameraDevice)aCamera).Connect(aMediaTypeIndex);
				} else {
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Device: " + aDeviceName + " is not a DirectShowCameraDevice, using standart connect");
					aCamera.Connect();
				}
				

                // always add the device's image: for application and non-application
                if (this.isApplication){this.application.ActiveCameraName = aDeviceName;}
                this.addDeviceImage(aCamera.DeviceName);

                // Now see if the device has connected
                if (aCamera.IsConnected)
                {
                    this.TableOfConnectedDevices.Add(aCamera.DeviceName, aCamera);
                    this.activeCameraName = aDeviceName;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Connected imaging device: " + aDeviceName + ".");
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Imaging device: " + aDeviceName + " was not able to be connected.");
                }
                if (this.activeCameraName != null && this.TableOfConnectedDevices.Contains(this.activeCameraName) && ((ICameraDevice)this.TableOfConnectedDevices[this.activeCameraName]).DeviceManagerName == "LumeneraEtherNetDeviceManager")
                   ((ICameraDevice)this.TableOfConnectedDevices[this.activeCameraName]).setstreamingStatusCallback(this.streamingStatusCallback);
		    }
        }

        /// <summary>
        /// Runs on the camera's event path for every event from a connected camera; the bitmap goes
        /// to the device image keyed by the active camera name, not by the sender's name.
        /// </summary>
        private void CameraEventHappend(object sender, CameraDeviceEventArgs e)
        {
            if(this.showCameraEvents){MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVENT, "Camera Event: from " + ((CameraDevice)sender).DeviceName + ", " + e.EventType + ", " + e.EventName + ", " + e.EventMessage);}
            // Store the image in the hashtable
            if (e.EventName == CameraDeviceEventArgs.CameraEventNames.grabImage)
            {
                Image anImage = (Image)this.deviceImageTable[this.activeCameraName];
                // A missing entry gives null from the Hashtable indexer, so the event is then only
                // logged.
                if (anImage != null)
                {
                    anImage.BitmapImage = (System.Drawing.Bitmap) e.EventData;
                    // Tells subscribers of this Image that its bitmap changed.
                    anImage.FireImageChanged();
                }
            }
            // Let the application know we've got a new image.
            if (this.isApplication && this.application.Active)
            {
                // Wakes the worker after every camera event, not only grabs, while the application
                // is active.
                this.application.ProcessNow();
            }
        }

        /// <summary>
        /// Subscribes the handler to cameras already connected now and remembers it so
        /// ConnectDevice subscribes later cameras.
        /// </summary>
        public void registerForCameraEvent(CameraDeviceEventHandler eventFct)
        {
            this.CameraEventListners.Add(eventFct);
            foreach (ICameraDevice aDevice in this.TableOfConnectedDevices.Values)
            {
                aDevice.CameraEvent += eventFct;
            }
        }

        /**
         * Is the camera with name aDeviceName currently connected?
         */
        public Boolean isCameraConnected(String aDeviceName)
        {
            // Returns false for a null name, before the table exists, or when the name was never
            // connected.
            if (aDeviceName == null || this.TableOfConnectedDevices == null || !this.TableOfConnectedDevices.Contains(aDeviceName)) {return false;}
            
            ICameraDevice aDevice = (ICameraDevice)this.TableOfConnectedDevices[aDeviceName];
            
            return aDevice.IsConnected;
        }

        /**
         * Returns the connected camera with name aDeviceName, or null if there is none.
         */
        public ICameraDevice getDevice(String aDeviceName)
        {
            if (aDeviceName == null || this.TableOfConnectedDevices == null || !this.TableOfConnectedDevices.Contains(aDeviceName)) {return null;}
            
            ICameraDevice aDevice = (ICameraDevice)this.TableOfConnectedDevices[aDeviceName];
            
            return aDevice;
        }

        /// <summary>
        /// Removes the camera from the connected table and drops its device image; activeCameraName
        /// is left unchanged while the application's copy is set to the empty string.
        /// </summary>
        public void DisconnectDevice(string aDeviceName)
        {
            ICameraDevice aDevice = (ICameraDevice)this.TableOfConnectedDevices[aDeviceName];
            if (aDevice.IsConnected)
            {
                aDevice.Disconnect();
            }
            this.TableOfConnectedDevices.Remove(aDevice.DeviceName);
            if (this.isApplication)
            {
                this.application.ActiveCameraName = "";
            }
            this.removeDeviceImage(aDeviceName);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.STATUS, "Disconnected imaging device: " + aDeviceName + ".");
        }

        /// <summary>
        /// Returns a copy of the names of every discovered camera, connected or not.
        /// </summary>
        public ArrayList GetDeviceList()
        {
            ArrayList aList = new ArrayList(this.TableOfDevices.Keys);
            return aList;
        }

        public DeviceParameter getDeviceParameter(String aDeviceName, String aParameterName)
        {
            ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
            return aDevice.GetParameter(aParameterName);
        }

        public void setDeviceParameter(String aDeviceName, DeviceParameter aParameter)
        {
            ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
            aDevice.SetParameter(aParameter);
        }

        public ArrayList getParameterNameList(String aDeviceName)
        {
            ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
            return aDevice.GetParameterNameList();
        }

        /// <summary>
        /// Called once processing ends; signalling the auto-reset event lets exactly one waiting
        /// GrabImage continue.
        /// </summary>
        public void ProcessingFinished()
        {
            this.busyProcessingEvent.Set();
        }

        public Hashtable getParameterTable(String aDeviceName)
        {
            ICameraDevice aDevice = (ICameraDevice)TableOfConnectedDevices[aDeviceName];
            return aDevice.GetParameterTable();
        }

        /// <summary>
        /// Stores the callback for later connects and forwards it at once if the active camera is
        /// connected and has the matching device manager name.
        /// </summary>
        public void setstreamingStatusCallback(statusMessage aStreamingStatusCallback)
        {
            this.streamingStatusCallback = aStreamingStatusCallback; 

            // Native LumeneraEtherNetDeviceManager method
            if (this.activeCameraName != null && this.TableOfConnectedDevices.Contains(this.activeCameraName) && ((ICameraDevice)this.TableOfConnectedDevices[this.activeCameraName]).DeviceManagerName == "LumeneraEtherNetDeviceManager")
                ((ICameraDevice)this.TableOfConnectedDevices[this.activeCameraName]).setstreamingStatusCallback(this.streamingStatusCallback);
        }

    }
}
