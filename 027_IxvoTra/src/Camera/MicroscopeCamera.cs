/*
 * Drives one microscope camera, either a uEye device or a DirectShow device, through a controller
 * object, and sends all device work through one command buffer whose callback runs each queued
 * command in turn. Public methods build a command, queue it, wait on a return signal if it is
 * blocking, then read the result from a shared field that the executor wrote (device list,
 * parameter list, parameter, foundCamera). A dedicated thread waits on a grab signal and asks the
 * device for a frame. Frames come back through a controller event and are kept as the latest
 * image. Frames tagged with a request message are also stored in a keyed list that SaveImageList
 * writes out as JPEG files. Continuous capture is a loop between that thread and the class's own
 * event handler, which re-signals after each captured image.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ApplicationController;
using DeviceLib.uEye;
using DirectShowDeviceLib;
using ElbeRen;
using ElbeRen.Interfaces;
using ElbeRen.IO;
using LanviZa;
using uEye;
using uEye.Defines;
using Configuration = uEye.Configuration;

#endregion

namespace IxvoTra.Camera
{
    /// <summary>
    /// Owns the controller, the command buffer and the grab thread. Construction starts all of
    /// them, and Close or Dispose tears them down again.
    /// </summary>
    public class MicroscopeCamera : IDisposable
    {
        #region Delegates

        /// <summary>
        /// Signature of the class's own event. Handlers run synchronously on whichever thread
        /// raises it: the command-buffer thread, the controller's event thread or the calling
        /// thread.
        /// </summary>
        public delegate void CameraEventHandlerDel(object sender, MicroscopeCameraEventArgs args);

        #endregion

        #region CameraResolutions enum

        /// <summary>
        /// Requested resolution for ChangeMediaType. The executor uses Unknown to mean no
        /// resolution was given, and in that case it uses the command's raw MediaType instead.
        /// </summary>
        public enum CameraResolutions
        {
            High,
            Low,
            Unknown
        }

        #endregion

        #region CameraTypes enum

        /// <summary>
        /// Connected camera kind. The only values this class assigns are UEyeUi149xLeC,
        /// DxDigitalMicroscope, DxHdCamera and Unknown. Undefined is the starting value until a
        /// connect succeeds.
        /// </summary>
        public enum CameraTypes
        {
            DxDigitalMicroscope,
            DxHdCamera,
            UEyeUi149xLeC,
            Unknown,
            Undefined,
            UEyeUi1480LeC,
            UEyeUi1225LeCSighting,
            UEyeUi149xSeC,
            UEyeUi149xSeM
        }

        /// <summary>
        /// Name of the connected device as the controller lists it. CommandChangeMediaType reuses
        /// it to reconnect the DirectShow camera at another media index.
        /// </summary>
        private string cameraDeviceName;

        #endregion

        #region Variables and Properties

        #region Variables

        /// <summary>
        /// Created by the Setup command on the command-buffer thread. Every other command and Close
        /// dereference it, so Setup must have run first.
        /// </summary>
        private Controller theCameraController;
        private MeldatroProperties properties;
        /// <summary>
        /// Generic handle to the connected device. The next two fields hold the same object cast to
        /// its concrete type, and only the one matching the connected kind is assigned.
        /// </summary>
        private ICameraDevice cameraDevice;
        private DirectShowCameraDevice cameraDeviceDx;
        private UEyeCameraDevice cameraDeviceUEye;

        /// <summary>
        /// Read by CameraThreadWorker to pick its grab loop, and written by the connect commands.
        /// </summary>
        private CameraTypes cameraType = CameraTypes.Undefined;

        /// <summary>
        /// Device-name prefixes matched by FindCamera with StartsWith, so any suffix the controller
        /// appends to a listed name still matches.
        /// </summary>
        private const string CameraName = "Digital microscope";
        private const string CameraNameNew = "HD CAMERA";
        private const string CameraNameUEye = "uEye_UI149xLE-C";

        /// <summary>
        /// continuousCapture makes each ImageCaptured event request the next frame.
        /// continuousCaptureStopping stays true until one more frame arrives after stopping, and
        /// StopContinuousCapture polls it.
        /// </summary>
        private bool continuousCapture;
        private bool continuousCaptureStopping;

        /// <summary>
        /// Latest frame from the device. It is replaced on every ImageCaptured event and read only
        /// as a clone under imageLock.
        /// </summary>
        private Bitmap image;

        private readonly object imageLock = new object();

        /// <summary>
        /// Result slots filled by ExcuteCameraCommand and returned by the public getters after
        /// QueCameraCommand returns. They hold valid data only if the command finished before the
        /// getter reads them.
        /// </summary>
        private List<string> deviceList;
        private List<string> parameterList;
        private DeviceParameter deviceParameter;

        /// <summary>
        /// Queue whose callback, ExcuteCameraCommand, performs every device operation, so those
        /// operations never run concurrently with each other.
        /// </summary>
        private ObjectBuffer commandBuffer = new ObjectBuffer("Camera Command Buffer");
        /// <summary>
        /// Set by ExcuteCameraCommand after a blocking command finishes. QueCameraCommand waits on
        /// it for up to the command's Timeout.
        /// </summary>
        private readonly AutoResetEvent commandReturnWait = new AutoResetEvent(false);

        public const string DevicePropertyExposure = "Exposure";

        /// <summary>
        /// Images requested through CaptureImage(MicroscopeImage), keyed by their Message.
        /// CameraDeviceEventHandler fills in each entry's bitmap when the frame with that message
        /// arrives.
        /// </summary>
        private Dictionary<string, MicroscopeImage> imageList = new Dictionary<string, MicroscopeImage>();

        private readonly object eventLock = new object();

        /// <summary>
        /// Auto-reset signal that wakes the grab thread once per Set. Several Sets before the
        /// thread wakes still produce only one grab.
        /// </summary>
        private readonly AutoResetEvent cameraGrabImageWait = new AutoResetEvent(false);

        /// <summary>
        /// Backing delegate for TheCameraEventHandler. It is changed only under eventLock.
        /// </summary>
        private CameraEventHandlerDel cameraEventHandler;

        /// <summary>
        /// Gates parameter reads, writes and listing. It is set only when the class's own handler
        /// sees a CameraReady event, and cleared on close, disconnect, not found and at the start
        /// of a connect.
        /// </summary>
        private bool cameraReady;

        private bool cameraThreadRunning;

        private Thread cameraThread;
        private bool closingCameraThread;

        private bool foundCamera;
        /// <summary>
        /// Tag passed to the next grab and echoed back in the ImageCaptured event. The default
        /// "non" means the frame is not destined for imageList.
        /// </summary>
        private string imageGrabMessage = "non";

        private const string defaultImageGrabMessage = "non";
        private readonly object imageGrabMessageLock = new object();

        /// <summary>
        /// Optional extra image written by SaveImageList next to the list images. ClearImageList
        /// sets it back to null.
        /// </summary>
        public MeldatroImage FocusStackedImage;

        /// <summary>
        /// DirectShow media-type indexes used for high and low resolution. They start at 11 and 0,
        /// the HD CAMERA path sets 12 and 14, and the first SetupCameraDevice scan overwrites both.
        /// mediaNumbersFound makes that scan run only once.
        /// </summary>
        private int mediaNumHighRes = 11;
        private int mediaNumLowRes;
        private bool mediaNumbersFound;

        #endregion Variables

        #region Properties

        public CameraTypes CameraType
        {
            get { return cameraType; }
        }

        public ICameraDevice CameraDevice
        {
            get { return cameraDevice; }
        }

        #endregion Properties

        #endregion Variables and Properties


        /// <summary>
        /// Starts the command buffer and the grab thread immediately, so the object is live as soon
        /// as it exists. Dispose or Close must be called to stop both.
        /// </summary>
        public MicroscopeCamera(MeldatroProperties meldatroProperties)
        {
            properties = meldatroProperties;
            Init();
        }

        /// <summary>
        /// Order matters here. The self-handler is attached before anything can raise events. The
        /// buffer callback is registered before Start. Setup is queued before the thread starts, so
        /// the controller exists before any connect command can run.
        /// </summary>
        private void Init()
        {
            TheCameraEventHandler += CameraTheMeldatroCameraEventHandler;

            commandBuffer.SetProcessObjectCallBack(ExcuteCameraCommand);
            commandBuffer.Start();

            SetupController();

            CameraThreadInit();
            CameraThreadStart();
        }

        #region CameraCommand

        /// <summary>
        /// Runs on the command buffer's thread, one command at a time. Results leave through shared
        /// fields or through the command object itself, and the blocking caller is released only
        /// after the work is done.
        /// </summary>
        private void ExcuteCameraCommand(object anobject)
        {
            var cameraCommand = (CameraCommand) anobject;

            switch (cameraCommand.Type)
            {
                case CameraCommand.Types.Setup:
                    CommandSetupController();
                    break;


                // An empty name means auto-detect by the known prefixes. A given name connects
                // that exact device, which must be DirectShow.
                case CameraCommand.Types.Connect:

                    if (String.IsNullOrEmpty(cameraCommand.CameraName))
                    {
                        CommandConnectCamera();
                    }
                    else
                    {
                        CommandConnectCamera(cameraCommand.CameraName);
                    }
                    break;


                case CameraCommand.Types.Close:
                    Thread.Sleep(100);
                    CommandCloseCamera();
                    break;


                case CameraCommand.Types.GetDeviceNameList:
                    deviceList = CommandGetDeviceNameList();
                    break;


                case CameraCommand.Types.GetParameterList:
                    parameterList = CommandGetParameterList();
                    break;


                // The result is stored both in the shared field and on the command object, so
                // FinishedCameraCommand listeners also receive it.
                case CameraCommand.Types.GetDeviceParameter:
                    deviceParameter = CommandGetDeviceParameter(cameraCommand.ParameterName);
                    cameraCommand.Parameter = deviceParameter;
                    break;


                case CameraCommand.Types.SetDeviceParameter:
                    CommandSetDeviceParameter(cameraCommand.Parameter);
                    break;


                case CameraCommand.Types.ChangeMediaType:
                    // Unknown marks that no resolution was given. The int overload of
                    // ChangeMediaType leaves CameraResolution unset, so it reaches the MediaType
                    // branch only when that field reads Unknown.
                    if (cameraCommand.CameraResolution == CameraResolutions.Unknown)
                    {
                        CommandChangeMediaType(cameraCommand.MediaType);
                    }
                    else
                    {
                        CommandChangeMediaType(cameraCommand.CameraResolution);
                    }
                    break;


                case CameraCommand.Types.Unknown:
                    break;
            }

            // Releases the caller in QueCameraCommand. Non-blocking commands never touch
            // commandReturnWait.
            if (cameraCommand.Blocking)
            {
                Thread.Sleep(10);
                commandReturnWait.Set();
            }

            // Raised after every command, including Unknown and commands that failed silently
            // because the camera was not ready.
            OnMicroscopeCameraEventHandler(
                new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.FinishedCameraCommand)
                    {CameraCommand = cameraCommand});
        }

        /// <summary>
        /// Called from Init. If Setup is not blocking, this returns before the controller is
        /// created and relies on queue order to run Setup first.
        /// </summary>
        private void SetupController()
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.Setup);
            QueCameraCommand(cmd);
        }

        /// <summary>
        /// Reads foundCamera after queueing, so the CameraReady or CameraNotFound result depends on
        /// the Connect command having finished by then. A CameraReady event is also what sets
        /// cameraReady through the self-handler.
        /// </summary>
        public void ConnectCamera()
        {
            foundCamera = false;
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.Connect);
            QueCameraCommand(cmd);

            if (foundCamera)
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraReady));
            }
            else
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraNotFound));
            }
        }

        /// <summary>
        /// Same flow as ConnectCamera, but connects the named device through
        /// CommandConnectCamera(string). foundCamera becomes true only for a DirectShow device.
        /// </summary>
        public void ConnectCamera(string aCameraName)
        {
            foundCamera = false;
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.Connect) {CameraName = aCameraName};
            QueCameraCommand(cmd);

            if (foundCamera)
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraReady));
            }
            else
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraNotFound));
            }
        }

        /// <summary>
        /// Returns whatever the executor last stored in deviceList. If the command has not finished
        /// yet, this is the previous result or null.
        /// </summary>
        public List<string> GetDeviceNameList()
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.GetDeviceNameList);
            QueCameraCommand(cmd);
            return deviceList;
        }

        public List<string> GetParameterList()
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.GetParameterList);
            QueCameraCommand(cmd);
            return parameterList;
        }

        /// <summary>
        /// Returns null when the camera is not ready or the device has no such parameter. The value
        /// is read from the shared deviceParameter field.
        /// </summary>
        public DeviceParameter GetDeviceParameter(string aDeviceParameterName)
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.GetDeviceParameter)
                                    {ParameterName = aDeviceParameterName};
            QueCameraCommand(cmd);
            return deviceParameter;
        }

        public void SetDeviceParameter(DeviceParameter aDeviceParameter)
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.SetDeviceParameter) {Parameter = aDeviceParameter};
            QueCameraCommand(cmd);
        }

        #region Camera Parameters

        /// <summary>
        /// Works on a copy of the current parameter. An out-of-range value, as judged by
        /// checkParameterValue, is dropped without a message. A missing or non-numeric parameter
        /// only logs a warning.
        /// </summary>
        public void SetValueParameter(int avalue, string devicePropertyName)
        {
            DeviceParameter tempPar = GetDeviceParameter(devicePropertyName);

            if (tempPar != null && tempPar.IsNumericParameter)
            {
                DeviceParameter setDevicePar = new DeviceParameter(tempPar);
                if (setDevicePar.checkParameterValue(avalue))
                {
                    setDevicePar.ValueInt = avalue;
                    SetDeviceParameter(setDevicePar);
                }
            }
            else
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageWarning,
                                                     "SetValueParameter: " + devicePropertyName + " Value: " + avalue +
                                                     " tempPar: " + tempPar);
        }

        /// <summary>
        /// Switches the parameter between auto and manual, then reads it back through a second
        /// queued command so the logged value reflects the device.
        /// </summary>
        internal void SetAutoParameter(bool avalue, string devicePropertyName)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Setting " + devicePropertyName + " auto: " + avalue);

            DeviceParameter tempPar;
            tempPar = GetDeviceParameter(devicePropertyName);

            if (tempPar != null && tempPar.IsNumericParameter)
            {
                DeviceParameter setDevicePar = new DeviceParameter(tempPar);
                setDevicePar.StatusAutoManual = avalue;
                SetDeviceParameter(setDevicePar);
                DeviceParameter readBackPar = GetDeviceParameter(devicePropertyName);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Done " + devicePropertyName + " value: " + readBackPar);
            }
        }

        #endregion

        /// <summary>
        /// Saves under the shared MicroscopeImage.SavePath.
        /// </summary>
        public string SaveImageList()
        {
            return SaveImageList(MicroscopeImage.SavePath);
        }

        /// <summary>
        /// Builds savePath\Sample_[SampleName_]&lt;measurement
        /// time&gt;\&lt;Well1|Well2|unknown&gt;_&lt;now&gt;, then writes every list image that has
        /// a bitmap as &lt;Message&gt;.jpg, plus any focus-stacked image. The path is stored in
        /// WellSavePath and returned. It returns null only when imageList is null.
        /// </summary>
        public string SaveImageList(string savePath)
        {
            if (imageList != null)
            {
                string directoryPath = savePath;
                string sampleName = MicroscopeImage.SampleName;
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                string pathElement1 = "Sample_";
                string pathElement1NoSampleName = pathElement1;
                if (!String.IsNullOrEmpty(sampleName))
                {
                    pathElement1 += sampleName + "_";
                }
                // Both timestamps use yyyyMMddHHmmss, so a sample named S7 gives a folder named
                // Sample_S7_ followed by 14 digits. The second string keeps the same form without
                // the sample name, for the fallback below.
                pathElement1 += MicroscopeImage.TakeMeasurementTime.ToString("yyyyMMddHHmmss");
                pathElement1NoSampleName += MicroscopeImage.TakeMeasurementTime.ToString("yyyyMMddHHmmss");

                string pathElement2 = "";
                if (imageList.Count > 0)
                {
                    // The well label comes from the first stored image only. The dictionary's
                    // value order decides which image that is.
                    MicroscopeImage anImageResult = imageList.Values.First();
                    if (anImageResult != null)
                    {
                        if (anImageResult.CassetteState == MeldatroConstants.CassetteStates.CueWell1)
                            pathElement2 = "Well1";
                        else if (anImageResult.CassetteState == MeldatroConstants.CassetteStates.CueWell2)
                            pathElement2 = "Well2";
                        else
                            pathElement2 = "unknown";
                    }
                    else
                    {
                        pathElement2 = "unknown";
                    }
                }
                else
                {
                    pathElement2 = "unknown";
                }
                // Appending the current time gives every save its own subfolder, even for the same
                // measurement and well.
                pathElement2 = pathElement2 + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");

                string path1Total = Path.Combine(pathElement1, pathElement2);
                string path1NoSampleNameTotal = Path.Combine(pathElement1NoSampleName, pathElement2);
                string path = Path.Combine(directoryPath, path1Total);

                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        // Any failure creating the folder falls back to the same layout without
                        // the sample name. A second failure is not caught and propagates to the
                        // caller.
                        MessageHandler.Instance.ExceptionOccured(" Directory.CreateDirectory(" + path + ");", ex);
                        path = Path.Combine(directoryPath, path1NoSampleNameTotal);
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageError,
                                                             "Using default path instead: " + path);
                        Directory.CreateDirectory(path);
                    }
                }

                //  Save the images
                foreach (MicroscopeImage image in imageList.Values)
                {
                    // Entries still waiting for their frame have no bitmap and are skipped rather
                    // than saved empty.
                    if (image.Image != null)
                    {
                        string theMessage = image.Message;

                        theMessage += ".jpg";

                        // The Message is used as the file name as-is, so messages shared by
                        // different saves overwrite each other's files.
                        string savePathAndFileName = Path.Combine(path, theMessage);
                        image.Image.Save(savePathAndFileName, ImageFormat.Jpeg);
                        OnMicroscopeCameraEventHandler(new MicroscopeCameraEventArgs(
                                                           MicroscopeCameraEventArgs.EventTypes.SaveImageFromList)
                                                           {Path = savePathAndFileName});
                    }
                }

                if (FocusStackedImage != null)
                {
                    // Millisecond time in the name separates repeated focus-stacked saves into the
                    // same folder.
                    string fileName = "FocusStacked" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".jpg";
                    string savePathAndFileName = Path.Combine(path, fileName);
                    FocusStackedImage.Image.Save(savePathAndFileName, ImageFormat.Jpeg);
                    OnMicroscopeCameraEventHandler(
                        new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.SaveFocusStackedImage)
                            {Path = savePathAndFileName});
                }

                // Published so other code can find the folder that was just written.
                MicroscopeImage.WellSavePath = path;
                return path;
            }
            else return null;
        }

        /// <summary>
        /// Teardown order: stop the capture loop, then the grab thread, then queue Close with a
        /// 1000 ms wait, then stop the buffer. After that it unhooks and disconnects the device.
        /// ClosedCamera is raised last, even if no device was connected.
        /// </summary>
        public void Close()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Started closing camera");
            StopContinuousCapture();
            CameraThreadStop();
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.Close) {Timeout = 1000};
            QueCameraCommand(cmd);
            commandBuffer.Stop();

            //  Stop the camera from sending events
            if (cameraDevice != null)
            {
                cameraDevice.CameraEvent -= cameraDevice_CameraEvent;
                cameraDevice.Disconnect();
                // Passing null to the controller replaces the CameraDeviceEventHandler
                // registration made by the Setup command.
                theCameraController.registerForCameraEvent(null);
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Finished closing camera");
            OnMicroscopeCameraEventHandler(new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.ClosedCamera));
        }

        #endregion CameraCommand

        /// <summary>
        /// Announces the command, hands it to the buffer thread and, for blocking commands, waits
        /// up to Timeout for commandReturnWait. A timeout only logs an error; the command still
        /// runs later and the caller proceeds with whatever the result fields hold.
        /// </summary>
        private void QueCameraCommand(CameraCommand aCameraCommand)
        {
            OnMicroscopeCameraEventHandler(new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.QueingCameraCommand)
                {CameraCommand = aCameraCommand});
            commandBuffer.Add(aCameraCommand);
            if (aCameraCommand.Blocking && !commandReturnWait.WaitOne(aCameraCommand.Timeout))
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageError,
                                                     "MicroscopeCamera.QueCameraCommand: command timed out: " +
                                                     aCameraCommand);
            }
        }

        /// <summary>
        /// Debug logging only. Frames are handled by CameraDeviceEventHandler through the
        /// controller. The sender cast assumes the event comes from a CameraDevice.
        /// </summary>
        private void cameraDevice_CameraEvent(object sender, CameraDeviceEventArgs e)
        {
            if (e.EventName != CameraDeviceEventArgs.CameraEventNames.ImageCaptured)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageDebug,
                                                     "CameraDeviceEvent: from " + ((CameraDevice) sender).DeviceName +
                                                     ", " + e.EventType +
                                                     ", " + e.EventName + ", " + e.EventMessage);
            }
        }

        /// <summary>
        /// Public, but called directly, not queued. When the camera is not ready or no device
        /// exists it silently does nothing.
        /// </summary>
        public void CommandSetDeviceParameter(DeviceParameter aDeviceParameter)
        {
            if (cameraDevice != null && cameraReady)
            {
                cameraDevice.SetParameter(aDeviceParameter);
            }
        }

        /// <summary>
        /// Registering CameraDeviceEventHandler here is what routes captured frames and connect or
        /// disconnect notices into this class.
        /// </summary>
        private void CommandSetupController()
        {
            theCameraController = new Controller {ShowCameraEvents = false};
            theCameraController.registerForCameraEvent(CameraDeviceEventHandler);
        }

        private DeviceParameter CommandGetDeviceParameter(string aDeviceParameter)
        {
            if (cameraDevice != null && cameraReady)
            {
                return cameraDevice.GetParameter(aDeviceParameter);
            }
            else return null;
        }

        /// <summary>
        /// Copies the untyped ArrayList into typed strings. The cast throws if the device returns a
        /// non-string entry. Returns null when not ready.
        /// </summary>
        private List<string> CommandGetParameterList()
        {
            if (cameraDevice != null && cameraReady)
            {
                ArrayList parameters = cameraDevice.GetParameterNameList();

                List<string> returnParameters = new List<string>();
                for (int i = 0; i < parameters.Count; i++)
                {
                    returnParameters.Add((string) parameters[i]);
                }
                return returnParameters;
            }
            return null;
        }

        /// <summary>
        /// Uses the controller directly, without a readiness check, so it works before any camera
        /// is connected.
        /// </summary>
        private List<string> CommandGetDeviceNameList()
        {
            return theCameraController.GetDeviceList().Cast<string>().ToList();
        }

        /// <summary>
        /// Returns the first listed name that starts with aName, or an empty string. Callers test
        /// the result with IsNullOrEmpty.
        /// </summary>
        private string FindCamera(string aName, ArrayList aDeviceList)
        {
            foreach (string deviceName in aDeviceList)
            {
                if (deviceName.StartsWith(aName))
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                         "Found: " + deviceName);
                    return deviceName;
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Did not find: " + aName);
            return string.Empty;
        }


        /// <summary>
        /// Tries the known kinds in a fixed priority: uEye first, then the digital microscope, then
        /// the HD camera. The first match sets cameraType and is connected. If nothing matches,
        /// foundCamera stays false. An exception raises CameraCouldNotConnect instead of
        /// propagating.
        /// </summary>
        private void CommandConnectCamera()
        {
            cameraReady = false;
            try
            {
                foundCamera = false;

                ArrayList deviceList = theCameraController.GetDeviceList();

                string deviceName = FindCamera(CameraNameUEye, deviceList);
                if (!String.IsNullOrEmpty(deviceName))
                {
                    cameraType = CameraTypes.UEyeUi149xLeC;
                    ConnectUeyeCameraDevice(deviceName);
                }
                else
                {
                    deviceName = FindCamera(CameraName, deviceList);
                    if (!String.IsNullOrEmpty(deviceName))
                    {
                        cameraType = CameraTypes.DxDigitalMicroscope;
                        int mediaTypeIndex = mediaNumHighRes;
                        ConnectDxCameraDevice(deviceName, mediaTypeIndex);
                    }
                    else
                    {
                        deviceName = FindCamera(CameraNameNew, deviceList);

                        if (!String.IsNullOrEmpty(deviceName))
                        {
                            cameraType = CameraTypes.DxHdCamera;
                            // The HD camera starts from indexes 12 and 14 before connecting. The
                            // first SetupCameraDevice scan inside ConnectDxCameraDevice then
                            // replaces both with the indexes it finds by name.
                            mediaNumHighRes = 12;
                            mediaNumLowRes = 14;
                            int mediaTypeIndex = mediaNumHighRes;
                            ConnectDxCameraDevice(deviceName, mediaTypeIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageHandler.Instance.ExceptionOccured("CommandConnectCamera(): ", ex);
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraCouldNotConnect));
            }
        }

        /// <summary>
        /// Disables CPU idle states on open before connecting, then connects, wires device events,
        /// forces exposure to manual at its minimum, loads uEyeSettings.ini from the entry
        /// assembly's folder and requests a first frame.
        /// </summary>
        private void ConnectUeyeCameraDevice(string aDeviceName)
        {
            IdleState cpuIdleState;
            Configuration.CPUIdleState.GetDisableOnOpen(out cpuIdleState);

            if (cpuIdleState != IdleState.BothDisabled)
            {
                Status status = Configuration.CPUIdleState.SetDisableOnOpen(IdleState.BothDisabled);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     string.Format("Disabling CPU Idle states for AC & DC: {0}", status)
                    );
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "CPU Idle states for AC & DC already disabled");
            }

            theCameraController.ConnectDevice(aDeviceName);
            cameraDevice = theCameraController.getDevice(aDeviceName);
            // The cast runs before the null check. A device of another type makes it throw into
            // CommandConnectCamera's catch.
            cameraDeviceUEye = (UEyeCameraDevice) cameraDevice;

            if (cameraDevice != null)
            {
                cameraDeviceName = aDeviceName;

                // Remove-then-add keeps a single subscription if the same device object is
                // connected again.
                cameraDevice.CameraEvent -= cameraDevice_CameraEvent;
                cameraDevice.CameraEvent += cameraDevice_CameraEvent;

                foundCamera = true;

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Connecting camera: " + aDeviceName);
                DeviceParameter exposurePar = CommandGetDeviceParameter(DevicePropertyExposure);
                if (exposurePar != null)
                {
                    exposurePar.StatusAutoManual = false;
                    // Exposure is pinned to its lowest allowed value in manual mode. The follow-up
                    // read fetches the value the device actually accepted.
                    exposurePar.ValueInt = exposurePar.Min;
                    CommandSetDeviceParameter(exposurePar);
                    exposurePar = CommandGetDeviceParameter(DevicePropertyExposure);
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageWarning,
                                                         "Cannot get Exposure parameter from camera.");
                }

                //  Get the camera settings
                string settingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                                                   "uEyeSettings.ini");
                // The settings file is loaded after the exposure change, so any exposure stored in
                // the file takes effect in place of the minimum.
                cameraDeviceUEye.LoadSettings(settingsFile);

                string parameterFileContents = FileHelper.ReadFileToString(settingsFile);

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "uEyeSettings.ini contents: " + Environment.NewLine +
                                                     parameterFileContents);

                // Gives the camera time to apply the loaded settings before they are read back and
                // logged.
                Thread.Sleep(500);

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Camera settings: " + Environment.NewLine +
                                                     cameraDeviceUEye.Cam.CameraSettingsToString());

                theCameraController.GrabImage(aDeviceName);
            }

        }


        /// <summary>
        /// Connects a DirectShow device at aMediaTypeIndex. On the first connection it also scans
        /// the device's media list. If the index the scan finds differs from the one the device is
        /// using, it disconnects and reconnects at the scanned index. It then pins exposure to
        /// minimum manual and grabs a first frame.
        /// </summary>
        private void ConnectDxCameraDevice(string aDeviceName, int aMediaTypeIndex)
        {
            bool cameraConnected = false;
            int nrOfTries = 0;

            CameraImageType aCameraImageType = new CameraImageType();

            do
            {
                nrOfTries++;
                Thread.Sleep(100);
                theCameraController.ConnectDirectXDevice(aDeviceName, aMediaTypeIndex);
                cameraDevice = theCameraController.getDevice(aDeviceName);
                cameraDeviceDx = (DirectShowCameraDevice) cameraDevice;
                cameraDeviceName = aDeviceName;

                cameraDevice.CameraEvent -= cameraDevice_CameraEvent;
                cameraDevice.CameraEvent += cameraDevice_CameraEvent;

                cameraDeviceDx.ShowImageTypes();

                // This is evaluated before SetupCameraDevice can replace mediaNumHighRes. A
                // request for the old high index therefore still counts as high after the scan
                // moves it. For example: called with 11 while high is 11, the scan finds the
                // 2560x2048 entry at index 3, and the device reports 11, so it reconnects at 3.
                bool wantHighResolution = (aMediaTypeIndex == mediaNumHighRes);

                // SetupCameraDevice returns false only on the scan pass. Later connects skip the
                // reconnect check and trust the index they were given.
                if (!SetupCameraDevice())
                {
                    int mediaToBeUsed = 0;
                    if (wantHighResolution)
                    {
                        mediaToBeUsed = mediaNumHighRes;
                    }
                    else
                    {
                        mediaToBeUsed = mediaNumLowRes;
                    }

                    if (mediaToBeUsed != cameraDeviceDx.CurrentMediaType)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                             "Disconnecting camera to connect at correct resolution");
                        // The sleeps space out stop, disconnect, cleanup and reconnect for the
                        // device.
                        Thread.Sleep(100);
                        theCameraController.StopStreaming(aDeviceName);
                        Thread.Sleep(100);
                        theCameraController.DisconnectDevice(aDeviceName);
                        Thread.Sleep(100);
                        theCameraController.CleanUpDevices();
                        Thread.Sleep(100);
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                             "Reconnecting camera to connect at correct resolution");
                        theCameraController.ConnectDirectXDevice(aDeviceName, mediaToBeUsed);
                        cameraDevice = theCameraController.getDevice(aDeviceName);
                        cameraDeviceDx = (DirectShowCameraDevice) cameraDevice;
                        cameraDeviceName = aDeviceName;

                        cameraDevice.CameraEvent -= cameraDevice_CameraEvent;
                        cameraDevice.CameraEvent += cameraDevice_CameraEvent;
                    }
                }

                // Records what the device ended up using, for the log line below.
                aCameraImageType.MediaType = cameraDeviceDx.MediaTypeString;
                aCameraImageType.Resolution = cameraDeviceDx.GetResolution();
                aCameraImageType.MediaNum = cameraDeviceDx.CurrentMediaType;

                cameraConnected = true;
                Thread.Sleep(100);
            } while (!cameraConnected && nrOfTries < 5);

            if (!cameraConnected)
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(
                        MicroscopeCameraEventArgs.EventTypes.CameraCouldNotConnectAtCorrectResolution));
            }

            // The DirectShow path marks the camera as found whenever it gets this far.
            foundCamera = true;

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Connecting camera: " + aDeviceName + " [" + cameraDeviceDx.MediaTypeString + "]: " + aCameraImageType);

            DeviceParameter exposurePar = CommandGetDeviceParameter(DevicePropertyExposure);
            if (exposurePar != null)
            {
                exposurePar.StatusAutoManual = false;
                exposurePar.ValueInt = exposurePar.Min;
                CommandSetDeviceParameter(exposurePar);
                exposurePar = CommandGetDeviceParameter(DevicePropertyExposure);
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageWarning,
                                                     "Cannot get Exposure parameter from camera.");
            }

            theCameraController.GrabImage(aDeviceName);
        }


        /// <summary>
        /// Connects an explicitly named device. Only DirectShow devices are accepted, and they are
        /// tagged Unknown type. Anything else logs a warning and leaves foundCamera false.
        /// </summary>
        private void CommandConnectCamera(string aCameraName)
        {
            foundCamera = false;
            theCameraController.ConnectDevice(aCameraName);

            ICameraDevice tempCamera = theCameraController.getDevice(aCameraName);
            if (tempCamera != null && tempCamera is DirectShowCameraDevice)
            {
                cameraType = CameraTypes.Unknown;

                cameraDevice = theCameraController.getDevice(aCameraName);
                cameraDeviceDx = (DirectShowCameraDevice) cameraDevice;
                cameraDeviceName = aCameraName;

                cameraDevice.CameraEvent -= cameraDevice_CameraEvent;
                cameraDevice.CameraEvent += cameraDevice_CameraEvent;

                // Runs the one-time media scan for its side effects only. No reconnect happens on
                // this path.
                SetupCameraDevice();

                theCameraController.GrabImage(aCameraName);
                foundCamera = true;
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageWarning,
                                                     "Not a DirectShowCameraDevice");
            }
        }


        /// <summary>
        /// Clearing cameraReady first makes parameter commands no-ops while the controller cleans
        /// up its devices.
        /// </summary>
        private void CommandCloseCamera()
        {
            cameraReady = false;
            if (theCameraController != null)
            {
                theCameraController.CleanUpDevices();
            }
        }

        #region Camera image

        /// <summary>
        /// Requests one frame with whatever tag imageGrabMessage holds, which is the default unless
        /// a tagged request is pending.
        /// </summary>
        public void CaptureImage()
        {
            cameraGrabImageWait.Set();
        }

        /// <summary>
        /// Stores the image under its Message and sets the grab tag under the grab thread's lock,
        /// so the thread reads a tag that matches the list entry. Dictionary.Add throws when the
        /// same Message is already pending.
        /// </summary>
        public void CaptureImage(MicroscopeImage aImage)
        {
            lock (imageGrabMessageLock)
            {
                imageGrabMessage = aImage.Message;
                imageList.Add(aImage.Message, aImage);
                cameraGrabImageWait.Set();
            }
        }

        /// <summary>
        /// Same result reporting as ConnectCamera: foundCamera is read after the command is queued.
        /// </summary>
        public void ChangeMediaType(CameraResolutions aCameraResolution)
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.ChangeMediaType)
                                    {CameraResolution = aCameraResolution};
            QueCameraCommand(cmd);

            if (foundCamera)
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraReady));
            }
            else
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraNotFound));
            }
        }

        /// <summary>
        /// Switches a DirectShow camera to a raw media index instead of a named resolution.
        /// </summary>
        public void ChangeMediaType(int aMediaType)
        {
            CameraCommand cmd = new CameraCommand(CameraCommand.Types.ChangeMediaType) {MediaType = aMediaType};
            QueCameraCommand(cmd);

            if (foundCamera)
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraReady));
            }
            else
            {
                OnMicroscopeCameraEventHandler(
                    new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraNotFound));
            }
        }

        /// <summary>
        /// A media-type change on DirectShow needs a full reconnect. Capture is stopped first so no
        /// grab runs against the device while it is being replaced.
        /// </summary>
        private void CommandChangeMediaType(int aMediaType)
        {
            StopContinuousCapture();
            Thread.Sleep(100);

            CommandCloseCamera();
            ConnectDxCameraDevice(cameraDeviceName, aMediaType);
        }

        /// <summary>
        /// A DirectShow device switches by reconnecting at the scanned index. A uEye device stays
        /// connected and changes pixel clock and sensor scaler from properties. The DirectShow
        /// check runs first, and only the device kind this class connected has its field set.
        /// </summary>
        private void CommandChangeMediaType(CameraResolutions aCameraResolution)
        {
            switch (aCameraResolution)
            {
                case CameraResolutions.High:
                    if (cameraDeviceDx != null)
                    {
                        StopContinuousCapture();
                        Thread.Sleep(100);

                        CommandCloseCamera();
                        ConnectDxCameraDevice(cameraDeviceName, mediaNumHighRes);
                    }
                    else if (cameraDeviceUEye != null)
                    {
                        StopContinuousCapture();
                        // To get highest resolatin we need to set a higher pixel clock (must not exceed pixelclock for exposure time)
                        for (int i = 0; i < 3; i++)
                        {
                            if (cameraDeviceUEye.Cam.SetPixelClock(properties.CameraUEyeHighResPixelClock))
                                break;
                        }
                        cameraDeviceUEye.Cam.SetSensorScaler(properties.CameraUEyeHighResSizeScaler,
                                                             SensorScalerMode.SensorScaler);
                    }
                    break;

                case CameraResolutions.Low:

                    if (cameraDeviceDx != null)
                    {
                        StopContinuousCapture();
                        Thread.Sleep(100);

                        CommandCloseCamera();
                        ConnectDxCameraDevice(cameraDeviceName, mediaNumLowRes);
                    }
                    else if (cameraDeviceUEye != null)
                    {
                        StopContinuousCapture();
                        for (int i = 0; i < 3; i++)
                        {
                            if (cameraDeviceUEye.Cam.SetPixelClock(properties.CameraUEyeLowResPixelClock))
                                break;
                        }
                        cameraDeviceUEye.Cam.SetSensorScaler(properties.CameraUEyeLowResSizeScaler,
                                                             SensorScalerMode.SensorScaler);
                    }
                    break;
            }
        }

        /// <summary>
        /// The single Set starts the chain. Each ImageCaptured event then re-signals the grab
        /// thread while the flag stays true. Calling it while already running does nothing.
        /// </summary>
        public void StartContinuousCapture()
        {
            if (!continuousCapture)
            {
                continuousCapture = true;
                cameraGrabImageWait.Set();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Continuous capture started");
            }
        }

        /// <summary>
        /// This blocks the caller for up to 500 × 10 ms = 5 s. It waits for
        /// CameraTheMeldatroCameraEventHandler to clear continuousCaptureStopping when the next
        /// ImageCaptured event arrives. If no image comes, it logs a warning and returns anyway.
        /// </summary>
        public void StopContinuousCapture()
        {
            if (continuousCapture)
            {
                continuousCaptureStopping = true;
                continuousCapture = false;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Continuous capture stopping");
                int i = 0;
                // The polled flag is cleared by CameraTheMeldatroCameraEventHandler on the first
                // ImageCaptured event after continuousCapture went false.
                while (continuousCaptureStopping && i < 500)
                {
                    i++;
                    Thread.Sleep(10);
                }
                if (continuousCaptureStopping)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageWarning,
                                                         "Continuous capture stopping wait for last image timed out.");
                }

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Continuous capture stopped");
            }
        }

        /// <summary>
        /// A new list each call, so callers can enumerate it while frames are still being added.
        /// The MicroscopeImage objects themselves are shared, not copied.
        /// </summary>
        public List<MicroscopeImage> ImageList
        {
            get { return new List<MicroscopeImage>(imageList.Values); }
        }

        /// <summary>
        /// Also drops the focus-stacked image, so the next SaveImageList writes only newly captured
        /// images.
        /// </summary>
        public void ClearImageList()
        {
            if (imageList != null)
            {
                imageList.Clear();
            }
            else
            {
                imageList = new Dictionary<string, MicroscopeImage>();
            }

            FocusStackedImage = null;
        }

        public bool ContinuousCapture
        {
            get { return continuousCapture; }
        }

        /// <summary>
        /// Returns a clone made under imageLock, so the caller owns the copy and the event handler
        /// can replace the original at any time.
        /// </summary>
        public Bitmap Image
        {
            get
            {
                lock (imageLock)
                {
                    if (image == null)
                    {
                        return null;
                    }
                    return (Bitmap) image.Clone();
                }
            }
        }

        #endregion Camera image

        #region Internal methods

        /// <summary>
        /// Turns off the device's own file saving, then, once per instance, looks up the high and
        /// low media indexes by name in the Image Type list. Returns true when the lookup was
        /// already done and false right after doing it. ConnectDxCameraDevice uses false as its cue
        /// to check the resolution.
        /// </summary>
        private bool SetupCameraDevice()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData, "Setting up camera");
            cameraDeviceDx.SaveImageToFile = false;

            if (mediaNumbersFound)
            {
                return true;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Finding Camera High and Low resolutions");

            DeviceParameter imageTypePar = cameraDeviceDx.GetParameter("Image Type");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Camera device parameter: " + imageTypePar);

            int tempMediaNumHighRes = 11;
            int tempMediaNumLowRes = 0;
            string res2560X2048 = "2560x2048 (24bits) (7fps) RGB24";
            string res640X480 = "640x480 (24bits) (30fps) RGB24";

            // When several names share a prefix, the last match wins. A missing name leaves its
            // default, 11 for high and 0 for low.
            for (int i = 0; i < imageTypePar.ValueNameList.Count; i++)
            {
                string name = (string) imageTypePar.ValueNameList[i];
                if (name.StartsWith(res2560X2048))
                {
                    tempMediaNumHighRes = i;
                }
                if (name.StartsWith(res640X480))
                {
                    tempMediaNumLowRes = i;
                }
            }

            mediaNumHighRes = tempMediaNumHighRes;
            mediaNumLowRes = tempMediaNumLowRes;
            mediaNumbersFound = true;

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "Finished finding Camera High and Low resolutions");

            return false;
        }

        /// <summary>
        /// Registered with the controller, so it runs on the controller's event thread. The frame
        /// is published as the latest image, copied into the matching list entry when tagged, then
        /// ImageCaptured is raised with the tag.
        /// </summary>
        private void CameraDeviceEventHandler(object sender, CameraDeviceEventArgs cameraDeviceEventArgs)
        {
            switch (cameraDeviceEventArgs.EventName)
            {
                case CameraDeviceEventArgs.CameraEventNames.ImageCaptured:
                    string message = cameraDeviceEventArgs.EventMessage;
                    // A frame without data raises no ImageCaptured event. A running continuous
                    // capture therefore waits for another signal, and a pending stop waits out its
                    // timeout.
                    if (cameraDeviceEventArgs.EventData == null)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageError,
                                                             "MicroscopeCamera.CameraDeviceEventHandler.ImageCaptured: Image == null. eventMessage: " +
                                                             cameraDeviceEventArgs.EventMessage);
                        break;
                    }
                    lock (imageLock)
                    {
                        // The latest image keeps the device's bitmap, and list entries get their
                        // own clone.
                        image = (Bitmap) cameraDeviceEventArgs.EventData;

                        if (message != defaultImageGrabMessage)
                        {
                            if (imageList.ContainsKey(message))
                            {
                                // Only keys added by CaptureImage(MicroscopeImage) are filled. A
                                // frame whose tag matches no entry is logged as an error and still
                                // counts as captured.
                                imageList[message].Image = (Bitmap) image.Clone();
                                OnMicroscopeCameraEventHandler(
                                    new MicroscopeCameraEventArgs(
                                        MicroscopeCameraEventArgs.EventTypes.ImageAddedToImageList)
                                        {EventMessage = message});
                            }
                            else
                            {
                                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageError,
                                                                     "MicroscopeCamera.CameraDeviceEventHandler.ImageCaptured: ImageList does not contain key: " +
                                                                     message);
                            }
                        }
                    }
                    OnMicroscopeCameraEventHandler(
                        new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.ImageCaptured)
                            {EventMessage = message});
                    break;

                case CameraDeviceEventArgs.CameraEventNames.Connected:
                    OnMicroscopeCameraEventHandler(
                        new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraConnected));
                    break;

                case CameraDeviceEventArgs.CameraEventNames.Disconnected:
                    OnMicroscopeCameraEventHandler(
                        new MicroscopeCameraEventArgs(MicroscopeCameraEventArgs.EventTypes.CameraDisconnected));
                    break;
            }
        }

        /// <summary>
        /// Subscribed in Init, it turns public events into internal state. ImageCaptured keeps
        /// continuous capture going or completes a stop. CameraReady, CameraDisconnected and
        /// CameraNotFound set cameraReady.
        /// </summary>
        private void CameraTheMeldatroCameraEventHandler(object sender, MicroscopeCameraEventArgs args)
        {
            switch (args.EventType)
            {
                case MicroscopeCameraEventArgs.EventTypes.ImageCaptured:
                    // While capture runs, each frame requests the next. The first frame after
                    // stopping clears the stopping flag, which releases StopContinuousCapture.
                    if (continuousCapture)
                    {
                        cameraGrabImageWait.Set();
                    }
                    else if (continuousCaptureStopping)
                    {
                        continuousCaptureStopping = false;
                    }
                    break;

                case MicroscopeCameraEventArgs.EventTypes.CameraReady:
                    cameraReady = true;
                    break;

                case MicroscopeCameraEventArgs.EventTypes.CameraDisconnected:
                    cameraReady = false;
                    break;

                case MicroscopeCameraEventArgs.EventTypes.CameraNotFound:
                    cameraReady = false;
                    break;

                case MicroscopeCameraEventArgs.EventTypes.QueingCameraCommand:
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageDebug,
                                                         "MicroscopeCamera: " + args);
                    break;
            }
        }

        #endregion Internal methods

        #region Events

        /// <summary>
        /// Reflects only the events this instance raised or received, not a live query of the
        /// device.
        /// </summary>
        public bool CameraReady
        {
            get { return cameraReady; }
        }

        /// <summary>
        /// Adding removes the handler first, so each handler is subscribed at most once, however
        /// many times it is added.
        /// </summary>
        public event CameraEventHandlerDel TheCameraEventHandler
        {
            add
            {
                lock (eventLock)
                {
                    cameraEventHandler -= value;
                    cameraEventHandler += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    cameraEventHandler -= value;
                }
            }
        }

        private void OnMicroscopeCameraEventHandler(MicroscopeCameraEventArgs args)
        {
            // The delegate is copied once, so a concurrent unsubscribe cannot null it between the
            // check and the call.
            CameraEventHandlerDel handler = cameraEventHandler;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion Events

        #region Camera thread

        /// <summary>
        /// Skips silently when no device is connected, and the tag is still reset by the caller.
        /// </summary>
        private void GrabImage(string aGrabMessage)
        {
            if (cameraDevice != null && cameraDevice.IsConnected)
            {
                cameraDevice.GrabImage(aGrabMessage);
            }
        }

        private void CameraThreadStart()
        {
            cameraThreadRunning = true;
            cameraThread.Start();
        }

        /// <summary>
        /// Runs at most once per instance because of closingCameraThread. Clearing the running flag
        /// and signalling twice wakes the thread out of WaitOne. It gets 500 ms to exit before
        /// being aborted.
        /// </summary>
        private void CameraThreadStop()
        {
            if (!closingCameraThread)
            {
                closingCameraThread = true;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Started CameraThreadStop");
                cameraThreadRunning = false;
                continuousCapture = false;
                Thread.Sleep(100);
                cameraGrabImageWait.Set();
                Thread.Sleep(100);
                cameraGrabImageWait.Set();

                if (cameraThread != null)
                {
                    cameraThread.Join(500);
                    if (cameraThread.IsAlive)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageError,
                                                             "MeldatroCameraThread could not be stopped, aborting.");
                        cameraThread.Abort();
                    }

                    cameraThread = null;
                }
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                     "Finished CameraThreadStop.");
            }
        }

        /// <summary>
        /// Creates the thread only if none exists. CameraThreadStart must follow, and Init calls
        /// both.
        /// </summary>
        private void CameraThreadInit()
        {
            if (cameraThread == null)
                cameraThread = new Thread(CameraThreadWorker) {Name = "MeldatroCameraThread"};
        }

        /// <summary>
        /// The branch is chosen from cameraType at the moment the thread starts. Init starts
        /// the thread right after queuing Setup, before any Connect has run, so cameraType is
        /// normally still Undefined here. When a uEye camera is connected later, the generic loop
        /// hands its pending request over and the worker re-enters on the GrabImageConfirm branch.
        /// </summary>
        private void CameraThreadWorker()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "MeldatroCameraThread starting.");


            // The uEye loop retries GrabImageConfirm every 10 ms until it succeeds or the thread
            // is told to stop. It holds imageGrabMessageLock the whole time, so
            // CaptureImage(MicroscopeImage) blocks until the grab completes.
            if (cameraType == CameraTypes.UEyeUi149xLeC)
            {
                while (cameraThreadRunning)
                {
                    cameraGrabImageWait.WaitOne();
                    lock (imageGrabMessageLock)
                    {
                        // Re-checked after waking, because CameraThreadStop signals the event only
                        // to let the thread exit.
                        if (cameraThreadRunning)
                        {
                            if (cameraDevice != null && cameraDevice.IsConnected)
                            {
                                bool imageOk = false;
                                bool timedOut = false;
                                while (!imageOk && cameraThreadRunning)
                                {
                                    imageOk = cameraDeviceUEye.GrabImageConfirm(imageGrabMessage);
                                    Thread.Sleep(10);
                                }
                                if (timedOut)
                                {
                                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageError,
                                                                         "Timeout of 30s elapsed before an image cound be aquired from the camera.");
                                    OnMicroscopeCameraEventHandler(
                                        new MicroscopeCameraEventArgs(
                                            MicroscopeCameraEventArgs.EventTypes.CameraCouldNotGrabImage));
                                }
                            }
                            // Resetting the tag after each grab means a later untagged request is
                            // not stored into imageList again.
                            imageGrabMessage = defaultImageGrabMessage;
                        }
                    }
                }
            }
            else
            {
                while (cameraThreadRunning)
                {
                    cameraGrabImageWait.WaitOne();
                    lock (imageGrabMessageLock)
                    {
                        if (cameraThreadRunning)
                        {
                            if (cameraType == CameraTypes.UEyeUi149xLeC)
                            {
                                // Keep the pending request for the uEye loop.
                                cameraGrabImageWait.Set();
                                break;
                            }
                            // The generic grab only asks the device for a frame. The result
                            // arrives later through CameraDeviceEventHandler, not here.
                            GrabImage(imageGrabMessage);
                            imageGrabMessage = defaultImageGrabMessage;
                        }
                    }
                }
                // Reached only after the break for a newly connected uEye camera. Re-entering
                // picks the uEye branch from the current cameraType.
                if (cameraThreadRunning)
                {
                    CameraThreadWorker();
                    return;
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageData,
                                                 "MeldatroCameraThread stopped.");
        }

        #endregion Camera thread

        #region IDisposable Members

        /// <summary>
        /// Same teardown as Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion
    }
}
