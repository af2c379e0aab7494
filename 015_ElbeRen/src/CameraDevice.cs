/*
 * Abstract base for camera devices, keeping a name-keyed table of DeviceParameter objects and
 * raising camera events to subscribers. The constructor reads the date-subfolder setting from
 * Settings and seeds the table with the TargetDir path parameter, so Settings must be loaded
 * before any device is built. Subclasses add their own parameters, set settingsGroupDevice and
 * then call setParametersFromXMLfile, which pushes each stored setting through their SetParameter.
 * Only TargetDir is handled here, through GetBaseParameter and SetBaseParameter, which subclasses
 * can call first. Captured files are named from the output directory, optional subdirectory,
 * optional date folder, device name and a millisecond timestamp.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace ElbeRen
{
    public abstract class CameraDevice : Interfaces.ICameraDevice
    {
        protected string deviceName;
        protected string deviceManagerName;
        /// <summary>
        /// Changed only by SetBaseParameter when TargetDir is set, and read by getPath for every
        /// generated file name.
        /// </summary>
        protected String outputDirectory = "c:\\";
        protected String subDirectory = "";
        /// <summary>
        /// Overwritten in the constructor from the controller setting, so this initializer never
        /// takes effect.
        /// </summary>
        protected bool usDateSubdir = true;
        protected int sessionImageCount;
        /// <summary>
        /// Key of the one parameter this base class handles itself; every other name is left to the
        /// subclass.
        /// </summary>
        protected static String CAMERA_PAR_TARGET_DIR = "TargetDir";
        private static String DEFAULT_TARGETDIR = "C:\\";
        /// <summary>
        /// The millisecond part keeps names from two grabs in the same second apart; only grabs
        /// within the same millisecond collide.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";
        public int sleepTime;
        /// <summary>
        /// Settings group that setParametersFromXMLfile looks values up in; a subclass must assign
        /// it before calling that method.
        /// </summary>
        protected String settingsGroupDevice;

        /// <summary>
        /// Keyed by DeviceParameter.ParameterName, so each name maps to at most one parameter
        /// object.
        /// </summary>
        protected Hashtable parameterTabel = new Hashtable();
        protected Hashtable parameterProcAmpTable = new Hashtable();

        protected bool isConnected = false;
        protected CameraDeviceEventArgs cameraEventArg;

        private readonly object eventLock = new object();
        private event CameraDeviceEventHandler cameraEvent;
        public event CameraDeviceEventHandler CameraEvent
        {
            // Removing before adding means a handler subscribed twice is still called only once
            // per event.
            add { lock (this.eventLock) { this.cameraEvent -= value; this.cameraEvent += value; } }
            remove { lock (this.eventLock) { this.cameraEvent -= value; } }
        }

        public CameraDevice(String deviceName)
        {
            this.deviceName = deviceName;
            // Unboxing throws if the setting is missing or is not a bool, so construction fails
            // rather than guessing a default.
            this.usDateSubdir = (bool)Settings.GetSettings().GetSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_DESTINATION_DATE_SUB_DIR);

            // Runs before the subclass constructor body, so TargetDir is already in the table when
            // the subclass adds its own parameters.
            buildStandartParameter();
        }

        public String SubDirectory
        {
            get { return this.subDirectory; }
            set { this.subDirectory = value; }
        }

        public String DeviceManagerName
        {
            get { return this.deviceManagerName; }
            set { this.deviceManagerName = value; }
        }

        public String DeviceName
        {
            get { return this.deviceName; }
            set { this.deviceName = value;}
        }

        /// <summary>
        /// Returns a new list of the names, in the Hashtable's unspecified order; editing it does
        /// not change the table.
        /// </summary>
        public ArrayList GetParameterNameList()
        {
            ArrayList namelist = new ArrayList();
            foreach (String parname in this.parameterTabel.Keys)
            {
                namelist.Add(parname);
            }
            return namelist;
        }

        public Hashtable GetParameterTable()
        {
            // Hands out the live table, so changes the caller makes go straight into this device's
            // parameters.
            return parameterTabel;
        }

        public bool IsConnected
        {
            get { return this.isConnected; }
            // Fires a connected or disconnected event on every assignment, even when the value
            // does not change.
            set {
                    this.isConnected = value;
                    CameraDeviceEventArgs e = new CameraDeviceEventArgs();
                    e.EventType = CameraDeviceEventArgs.CameraEventTypes.Information;
                    e.EventName = (isConnected ? CameraDeviceEventArgs.CameraEventNames.CameraConnected : CameraDeviceEventArgs.CameraEventNames.CameraDisconnected);
                    FireCameraEvent(e);
                }
        }

        public virtual void setstreamingStatusCallback(statusMessage aStreamingStatusCallback) { }
        
        public int SleepTime
        {
            get { return this.sleepTime; }
            set { this.sleepTime = value; }
        }
        override public String ToString()
        {
            String name = deviceName + " (" + deviceManagerName + ")";
            return name;
        }

        private void buildStandartParameter()
        {
            DeviceParameter outputDirParameter = new DeviceParameter(CAMERA_PAR_TARGET_DIR);
            outputDirParameter.IsPathParameter = true;
            outputDirParameter.Manual = true;
            // outputDirectory is not touched here; it follows this value only once
            // SetBaseParameter runs.
            outputDirParameter.ValuePath = DEFAULT_TARGETDIR;
            this.addParameter(outputDirParameter);
        }

        protected void setParametersFromXMLfile()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Setting default parameters from file.");
            SettingsEntry parameterSetting = new SettingsEntry();
            // Loops over a snapshot of the keys, because SetParameter may add, replace or remove
            // entries, and changing a Hashtable while enumerating its Keys throws
            // InvalidOperationException.
            ArrayList keysClone = (ArrayList)new ArrayList(parameterTabel.Keys).Clone();
            DeviceParameter parameter;
            foreach (String parameterName in keysClone)
            {
                parameter = (DeviceParameter)parameterTabel[parameterName];
                // The same SettingsEntry is filled on each hit; parameters with no stored setting
                // keep their current values and are not passed to SetParameter.
                if (Settings.GetSettings().GetSetting(this.settingsGroupDevice, ((DeviceParameter)parameterTabel[parameterName]).ParameterName, parameterSetting))
                {
                    // A type other than the four listed leaves the parameter's value unchanged,
                    // but it is still passed to SetParameter below; a value whose runtime type
                    // does not match its case throws InvalidCastException.
                    switch (parameterSetting.Type)
                    {
                        case "int":
                            {
                                parameter.ValueInt = (int)parameterSetting.Value;
                                break;
                            }
                        case "IPAddress":
                            {
                                parameter.ValueIp = (string)parameterSetting.Value;
                                break;
                            }
                        case "path":
                            {
                                parameter.ValuePath = (string)parameterSetting.Value;
                                break;
                            }
                        case "string":
                            {
                                parameter.ValueString = (string)parameterSetting.Value;
                                break;
                            }
                    }
                    this.SetParameter(parameter);
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Finished setting default parameters from file.");
        }

        /// <summary>
        /// Replaces any parameter of the same name rather than failing. A null name makes
        /// ContainsKey throw ArgumentNullException, an ArgumentException, which is reported through
        /// MessageHandler instead of propagating.
        /// </summary>
        protected void addParameter(DeviceParameter aParameter)
        {
            try
            {
                if (this.parameterTabel.ContainsKey(aParameter.ParameterName))
                {
                    this.parameterTabel.Remove(aParameter.ParameterName);
                }
                this.parameterTabel.Add(aParameter.ParameterName, aParameter);
            }
            catch (ArgumentException ex)
            {
                MessageHandler.Instance.ExceptionOccured("addParameter", ex);
            }
        }

        protected void RemoveParameter(DeviceParameter aParameter)
        {
            // Removing a name not in the table does nothing.
            parameterTabel.Remove(aParameter.ParameterName);
        }

        protected void ReplaceParamterInTable(DeviceParameter aParameter)
        {
            // The indexer adds the entry when it is missing and replaces it when it is present.
            this.parameterTabel[aParameter.ParameterName] = aParameter;
        }

        public abstract DeviceParameter GetParameter(String aParameterName);

        protected virtual void FireCameraEvent(CameraDeviceEventArgs e)
        {
            // With no subscribers nothing is raised and the source camera name is not stamped onto
            // the args.
            if (cameraEvent != null)
            {
                // Overwrites any source name the caller set, so every event names the device that
                // raised it.
                e.EventSourceCameraName = deviceName;
                cameraEvent(this, e);
            }
        }

        /// <summary>
        /// Returns null for any name other than TargetDir, which lets a subclass's GetParameter
        /// fall back to its own lookup.
        /// </summary>
        public DeviceParameter GetBaseParameter(String aParameterName)
        {
            DeviceParameter parameter = null;
            if (CAMERA_PAR_TARGET_DIR.Equals(aParameterName))
            {
                parameter = (DeviceParameter)parameterTabel[CAMERA_PAR_TARGET_DIR];
            }
            return parameter;
        }

        /// <summary>
        /// Returns true only for TargetDir, after storing the parameter and copying its ValuePath
        /// into outputDirectory; false tells the caller to handle the parameter itself.
        /// </summary>
        public bool SetBaseParameter(DeviceParameter aParameter)
        {
            if (CAMERA_PAR_TARGET_DIR.Equals(aParameter.ParameterName))
            {
                ReplaceParamterInTable(aParameter);
                outputDirectory = ((DeviceParameter)parameterTabel[CAMERA_PAR_TARGET_DIR]).ValuePath;
                return true;
            }
            return false;
        }

        public abstract bool SetParameter(DeviceParameter aParameter);

        protected static String getTimeStampString()
        {
            String timestamp = DateTime.Now.ToString(DATE_TIME_FORMAT);
            return timestamp;
        }
        /// <summary>
        /// Yields a path with no extension, for example the output folder plus "Cam1_" and the
        /// timestamp for a device named Cam1; getPath also creates the folder as a side effect.
        /// </summary>
        protected String getTimeStampFileName()
        {
            String file;
            String dir = this.getPath();
            file = Path.Combine(dir, deviceName + "_" + getTimeStampString());
            return file;
        }

        protected string getPath()
        {
            // An empty subDirectory leaves outputDirectory unchanged, and a rooted subDirectory
            // replaces it entirely under Path.Combine's rules.
            string str = Path.Combine(this.outputDirectory, this.subDirectory);
            if (this.usDateSubdir)
            {
                // Uses the current date on each call, so files written after midnight go into a
                // new folder; for example C:\ plus subdirectory run gives C:\run\ followed by the
                // day's folder.
                str = Path.Combine(str, DateTime.Now.ToString("yyyy_MM_dd"));
            }
            if (!Directory.Exists(str))
            {
                // CreateDirectory also creates any missing parent folders along the path.
                Directory.CreateDirectory(str);
            }
            return str;
        }
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void GrabImage();
        public abstract void GrabImage(int numberOfImages);
        public abstract void GrabImage(String aMessage);
        public abstract void startStreaming();
        public abstract void stopStreaming();
    }

    /// <summary>
    /// Carries one camera event; EventData holds the payload, such as captured image data, when the
    /// event has one.
    /// </summary>
    public class CameraDeviceEventArgs : EventArgs
    {
        public enum CameraEventNames
        {
            ImageCaptured, CameraConnected, CameraDisconnected, DeviceLost,
            // Names the camera devices raise, each an alias of the name the listeners read
            GrabImage = ImageCaptured, grabImage = ImageCaptured, ImageGrabed = ImageCaptured,
            NormalImageAvailable = ImageCaptured, Source = ImageCaptured, EVENT_NONE = ImageCaptured,
            Connected = CameraConnected, CONNECTED = CameraConnected, Disconnected = CameraDisconnected
        }
        public enum CameraEventTypes
        {
            Information, Warning, Error, Image,
            /// <summary>
            /// Aliases share their underlying values, so DEVICE compares equal to Information and
            /// each image alias compares equal to Image.
            /// </summary>
            CameraImage = Image, ImageGrabed = Image, FRAME_READY = Image, Acquired = Image, DEVICE = Information
        }
        public CameraEventNames EventName;
        public CameraEventTypes EventType;
        public String EventMessage;
        public Object EventData;
        public String EventSourceCameraName;
    }
}
