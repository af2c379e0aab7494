/*
 * Drives a camera through the cdAPI SDK. Connect opens the source described by PSourceInfo,
 * registers the event and release callbacks, enters release control and builds the device
 * parameter table from what the camera reports, and every later call uses the source handle it
 * stores. Each grab triggers a release whose image data the SDK writes to a timestamped JPEG file;
 * that file is loaded as a Bitmap and delivered to listeners in a FRAME_READY camera event. Zoom,
 * white balance, ISO and image type are read and written through GetParameter and SetParameter,
 * which translate between SDK codes and display names using lookup tables. A background thread can
 * repeat single-image grabs until it is stopped, and Disconnect undoes Connect in reverse order.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Collections;

using ElbeRen;
using CannonDeviceLib.cdSDK;

namespace CannonDeviceLib
{
    /// <summary>
    /// CannonCameraDevice implements the interface to control the Cannon digital cameras
    /// via the CANONCDK.
    /// </summary>
    public class CannonCameraDevice : CameraDevice
    {
        #region Parameter Names
        /// <summary>
        /// These four strings are the keys under which the device-specific parameters are stored in
        /// parameterTabel. They are also the case labels that GetParameter and SetParameter switch
        /// on, so changing one changes the name callers must pass.
        /// </summary>
        public const string CANNON_PAR_IMAGE_TYPE = "Image type";
        public const string CANNON_PAR_ISO = "ISO";
        public const string CANNON_PAR_WB = "White Balance";
        public const string CANNON_PAR_ZOOM = "Zoom";
        #endregion Parameter Names 

        /// <summary>
        /// Handle from CDRegisterEventCallbackFunction. A nonzero value means a registration is
        /// live, and both the failure cleanup in Connect and Disconnect unregister it.
        /// </summary>
        private uint m_hCallbackFunction;
        /// <summary>
        /// Source handle from CDOpenSource, passed to every SDK call in this class. Zero means no
        /// source is open, which Connect's cleanup and Disconnect both test before tearing down.
        /// </summary>
        private uint m_hSource;
        /// <summary>
        /// Holds the bitmap from the latest grab; each successful grab overwrites it with the same
        /// object it hands out as event data.
        /// </summary>
        private Bitmap m_image;
        private bool m_fCamTypeEOS;
        /// <summary>
        /// Set during Connect to true when any volume reports nonzero total space, and reset to
        /// false before that scan.
        /// </summary>
        private bool m_fMCard;
        /// <summary>
        /// True only while Release runs; it is set at its start and cleared on both its success and
        /// failure exits.
        /// </summary>
        private bool m_fProgramRelease;
        /// <summary>
        /// When true, Release and Disconnect call CDTermViewfinder first and clear it on success.
        /// </summary>
        private bool m_fVFEnd;
        private ushort m_FlashMode;
        private ushort m_ISOSpeed;
        private uint m_MaxOpticalZoomPos;
        private uint m_MaxZoomPos;
        private ushort m_PhotoEffect;
        /// <summary>
        /// Capability mask read once in Connect by GetReleaseControlCAP; Release tests one bit of
        /// it before shooting.
        /// </summary>
        private uint m_RelControlCap;
        /// <summary>
        /// The callback delegates are kept in fields, not locals, so they stay reachable as long as
        /// the SDK can still call back through them after registration.
        /// </summary>
        private cdType.cdReleaseEventCallbackFunction m_ReleaseEventCallbackFunction;
        private cdType.cdEventCallbackFunction m_EventCallbackFunction;
        private ushort m_ShootingMode;
        private ushort m_WB;
        private uint m_ZoomPos;
        private ushort m_ExposureCompensation;

        /// <summary>
        /// Passed as the callback context to registration, release control and CDRelease. It is
        /// zero at declaration and in the constructor, and nothing in this class changes it.
        /// </summary>
        private nint m_context = 0;
        private cdType.cdURational m_DZoomPos = new cdType.cdURational();
        private cdType.cdSourceInfo pSourceInfo = new cdType.cdSourceInfo();

        /// <summary>
        /// Read by streamingWorker on every pass and cleared by stopStreamingThread; clearing it is
        /// how the worker thread is told to finish.
        /// </summary>
        private bool streamingActive = false;
        private Thread streamingThread;
        private ThreadStart streamingThreadEntryPoint;
        /// <summary>
        /// The worker logs the running image count whenever sessionImageCount is a multiple of this
        /// value, for example at 5, 10 and 15.
        /// </summary>
        private int imageCounterMessageDisplayIntervall = 5;
        /// <summary>
        /// Maps each image type display string to its size and quality codes. It is filled during
        /// Connect and read by SetImageType, so an image type cannot be set before a successful
        /// Connect.
        /// </summary>
        private Hashtable imageTypeTable;

        /// <summary>
        /// Describes which source Connect opens and must be assigned first. A SourceType of
        /// cdENUM_SOURCETYPE_NONE makes Connect return at once without opening anything.
        /// </summary>
        public cdType.cdSourceInfo PSourceInfo
        {
            get { return this.pSourceInfo; }
            set { this.pSourceInfo = value; }
        }

        #region Constructor and Destructor
        /// <summary>
        /// Only resets the context and digital zoom fields and selects the Canon settings group; no
        /// SDK call is made until Connect.
        /// </summary>
        public CannonCameraDevice(String aDeviceName)
            : base(aDeviceName)
        {
            m_context = 0;
            m_DZoomPos = new cdType.cdURational();
            settingsGroupDevice = Settings.GROUP_DEVICE_CANON;
        }
        #endregion Constructor and Destructor

        #region public Methods
        /// <summary>
        /// A single instance field is overwritten by every grab, so grabs from the streaming thread
        /// and from other callers share it.
        /// </summary>
        private ElbeRen.CameraDeviceEventArgs cameraEventArg;

        public override void GrabImage()
        {
            // Same as the message overload with no message attached to the event.
            GrabImage(null);
        }

        /// <summary>
        /// Grabs an image and fires a frame ready event with it, carrying aMessage.
        /// </summary>
        public override void GrabImage(string aMessage)
        {
            // Release returns null on any SDK or file failure. In that case no event fires,
            // sessionImageCount is not incremented and no sleep happens.
            m_image = Release();
            if (m_image != null)
            {
                cameraEventArg = new ElbeRen.CameraDeviceEventArgs();
                cameraEventArg.EventType = CameraDeviceEventArgs.CameraEventTypes.FRAME_READY;
                cameraEventArg.EventName = CameraDeviceEventArgs.CameraEventNames.EVENT_NONE;
                cameraEventArg.EventData = m_image;
                cameraEventArg.EventMessage = aMessage;

                // The count is incremented before the event fires, so handlers already see the new
                // total.
                sessionImageCount++;
                FireCameraEvent(cameraEventArg);
                // Waits the base sleepTime after each successful frame, which delays the caller
                // before it can grab again.
                System.Threading.Thread.Sleep(sleepTime);
            }
        }


        /// <summary>
        /// Each successful shot fires its own FRAME_READY event without a message.
        /// </summary>
        public override void GrabImage(Int32 numberOfImages)
        {
            // CDAFLock is called with true once before the loop, even when numberOfImages is zero
            // or negative and no shot is taken.
            cdAPI.CDAFLock(m_hSource, true);

            // Unlike the single-image overloads, no message is attached and there is no sleep
            // between shots. A failed shot still uses up an iteration, so fewer than
            // numberOfImages events can fire.
            for (int i = 0; i < numberOfImages; i++)
            {
                m_image = Release();
                if (m_image != null)
                {
                    cameraEventArg = new ElbeRen.CameraDeviceEventArgs();
                    cameraEventArg.EventType = CameraDeviceEventArgs.CameraEventTypes.FRAME_READY;
                    cameraEventArg.EventName = CameraDeviceEventArgs.CameraEventNames.EVENT_NONE;
                    cameraEventArg.EventData = m_image;

                    sessionImageCount++;
                    FireCameraEvent(cameraEventArg);
                }
            }
        }


        /// <summary>
        /// Opens the source, locks the camera UI, registers the event callback, checks for a memory
        /// card, reads capability and model, and enters release control for image data. It then
        /// reads zoom, image types and parameters. A failing step before the zoom setup closes what
        /// was opened and leaves IsConnected false.
        /// </summary>
        public override void Connect()
        {
            // Returning here leaves IsConnected as it was and raises no message.
            if (pSourceInfo.SourceType == cdConstants.cdENUM_SOURCETYPE_NONE)
            {
                return;
            }

            uint s;
            // The do/while(false) block runs once. Each break jumps to the shared failure cleanup
            // below with s holding the failing status, while the success path returns from inside
            // the block.
            do
            {
                s = cdAPI.CDOpenSource(ref pSourceInfo, ref m_hSource);
                if (s != cdError.CD_OK)
                {
                    break;
                }

                s = cdAPI.CDLockUI(m_hSource);
                if (s != cdError.CD_OK)
                {
                    break;
                }

                this.m_EventCallbackFunction = new cdType.cdEventCallbackFunction(this.EventCallbackFunction);
                // The registration handle lands in m_hCallbackFunction, and the cleanup below
                // unregisters it whenever it is nonzero.
                s = cdAPI.CDRegisterEventCallbackFunction(m_hSource, this.m_EventCallbackFunction, (uint)(IntPtr)this.m_context, ref this.m_hCallbackFunction);
                uint zero = 0;
                uint hVolume = 0;
                cdType.cdVolumeInfo Info = new cdType.cdVolumeInfo();

                // Reset before scanning so a card seen by an earlier connection does not carry
                // over.
                this.m_fMCard = false;

                if ((s = cdAPI.CDEnumVolumeReset(m_hSource, ref zero)) != cdError.CD_OK)
                {
                    break;
                }

                bool volumeInfoError = false;
                // Volumes are walked until one reports nonzero TotalSpace; that volume marks a
                // memory card as present and stops the scan.
                while ((s = cdAPI.CDEnumVolumeNext(zero, ref hVolume)) == cdError.CD_OK)
                {
                    s = cdAPI.CDGetVolumeInfo(hVolume, ref Info);
                    if (s != cdError.CD_OK)
                    {
                        // The volume enumeration is released here because the shared cleanup only
                        // handles the callback, the UI lock and the source.
                        cdAPI.CDEnumVolumeRelease(zero);
                        volumeInfoError = true;
                        break;
                    }
                    if (Info.TotalSpace != 0)
                    {
                        this.m_fMCard = true;
                        break;
                    }
                }

                if (volumeInfoError)
                {
                    break;
                }

                // After the loop, s is CD_OK when the scan stopped on a card, since it then holds
                // the status of the last CDGetVolumeInfo. It is CD_ERROR_NOMOREDATA when all
                // volumes were read, and any other status is an enumeration failure. For example,
                // two volumes that both report TotalSpace 0 end with NOMOREDATA and m_fMCard
                // false.
                if (s != cdError.CD_OK && s != cdError.CD_ERROR_NOMOREDATA)
                {
                    cdAPI.CDEnumVolumeRelease(zero);
                    break;
                }

                if ((s = cdAPI.CDEnumVolumeRelease(zero)) != cdError.CD_OK)
                {
                    break;
                }

                uint hDevPropertyKind = 0;

                // The property enumeration stays open around the capability and model name reads
                // below and is released right after them.
                if ((s = cdAPI.CDEnumDevicePropertyReset(m_hSource, 0, ref hDevPropertyKind)) != cdError.CD_OK)
                {
                    break;
                }

                m_RelControlCap = GetReleaseControlCAP();

                string _CamDescription = GetModelName();
                // Only an exact model name of "EOS" sets the flag; a failed name read returns an
                // empty string and leaves it false.
                if (_CamDescription == "EOS")
                    this.m_fCamTypeEOS = true;
                else
                    this.m_fCamTypeEOS = false;

                s = cdAPI.CDEnumDevicePropertyRelease(hDevPropertyKind);
                hDevPropertyKind = 0;
                if (s != cdError.CD_OK)
                {
                    break;
                }

                this.m_ReleaseEventCallbackFunction = new cdType.cdReleaseEventCallbackFunction(this.ReleaseCallBackFunc);

                // Release control must be entered before CDSelectReleaseDataKind and before any
                // CDRelease in Release. If entering fails, nothing has to be exited, so only the
                // shared cleanup runs.
                if ((s = cdAPI.CDEnterReleaseControl(m_hSource, m_ReleaseEventCallbackFunction, (uint)(IntPtr)m_context)) != cdError.CD_OK)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                        "CDEnterReleaseControl Error " );

                    break;
                }

                ushort relDataKind = cdConstants.cdRELEASE_DATAKIND_IMAGEDATA;
                if ((s = cdAPI.CDSelectReleaseDataKind(m_hSource, relDataKind)) != cdError.CD_OK)
                {
                    // Release control was entered above, and the shared cleanup does not exit it,
                    // so it is exited here first.
                    cdAPI.CDExitReleaseControl(m_hSource);
                    break;
                }

                // Zoom limits must be read before buildParameterList, which uses the optical
                // maximum as the zoom parameter's Max.
                this.InitZoom();

                // Built before the parameter list so SetImageType can resolve image type names,
                // including during setParametersFromXMLfile.
                imageTypeTable = GetImageTypeMap();

                buildParameterList();

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING, "Camera Handle: " + m_hSource.ToString());
                // IsConnected becomes true only on this path, and it is set before the saved
                // settings are applied.
                IsConnected = true;
                setParametersFromXMLfile();
                return;
            } while (false);

            // A missing device skips the hex message here, but the two general messages below are
            // raised for every failure, including that one.
            if (s != cdError.CD_ERROR_NODEVICE)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "Error Nr.:" + s.ToString("X"));
            }

            // Undoes whatever may have succeeded (callback registration, UI lock, open source),
            // then zeroes the handles so Disconnect will not touch them again.
            if (m_hSource != 0)
            {
                if (m_hCallbackFunction != 0)
                {
                    cdAPI.CDUnregisterEventCallbackFunction(m_hSource, m_hCallbackFunction);
                    m_hCallbackFunction = 0;
                }
                cdAPI.CDUnlockUI(m_hSource);
                cdAPI.CDCloseSource(m_hSource);
                m_hSource = 0;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                   "Error connecting camera Nr.:" + s.ToString("X"));
            
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));

            IsConnected = false;
        }

        public override void startStreaming() 
        { 
            // A new thread object is created on every start, because a thread that has already run
            // cannot be started again.
            setupStreamingThread(); 
            startStreamingThread(); 
        }

        public override void stopStreaming() 
        { 
            // Blocks the caller until the worker finishes its current grab and sees the cleared
            // flag.
            stopStreamingThread(); 
        }

        /// <summary>
        /// Called by the SDK for camera events. Every path returns CD_OK, and the handling consists
        /// only of messages and a message-only camera event.
        /// </summary>
        private uint EventCallbackFunction(uint EventID, ref uint pData, uint DataSize, uint Context)
        {
            // Specific events return here, producing no message and no camera event.
            if (cdEVENT_SPECIFIER.cdEVENT_ISSPECIFIC(EventID) == true)
            {
                return cdError.CD_OK;
            }
            // The text is assembled from the severity and event names through stringValueLookUp,
            // so codes missing from the tables show as "(code) UNKNOWN CODE" instead of failing.
            string info = stringValueLookUp(cdEVENT_SEVERITY.cdEVENT_LIST, cdEVENT_SPECIFIER.cdEVENT_SEVERITY(EventID));
            info += " : " + stringValueLookUp(cdEVENT_CAMERA_EVENTS.cdEVENT_CAMERA_LIST, cdEVENT_SPECIFIER.cdEVENT_EVENTID(EventID));
            info += " : " + stringValueLookUp(cdEVENT_CAMERA_EVENTS.cdEVENT_CAMERA_LIST, cdEVENT_SPECIFIER.cdEVENT_EVENTID(EventID));

            // For battery changes, the level is decoded from pData and appended to the text.
            if (cdEVENT_SPECIFIER.cdEVENT_EVENTID(EventID) == cdEVENT_CAMERA_EVENTS.cdEVENT_BATTERY_LEVEL_CHANGED)
            {
                info += " : " + stringValueLookUp(cdEVENT_BATTERY.cdEVENT_BATTERY_LIST, cdEVENT_BATTERY.cdEVENT_BATTERYLEVELID(pData));
            }

            // Numbers are appended in hex; for example, pData 0x2A, EventID 0x1234 and DataSize 4
            // append " (2A) #1234 size: 4".
            info = info + " (" + pData.ToString("X") + ") #" + EventID.ToString("X") + " size: " + DataSize.ToString("X");

            ElbeRen.CameraDeviceEventArgs cameraEvent;
            // Only EventMessage is set; type, name and data keep their defaults, which sets these
            // events apart from the FRAME_READY events raised by the grabs.
            cameraEvent = new ElbeRen.CameraDeviceEventArgs();
            cameraEvent.EventMessage = info;
            FireCameraEvent(cameraEvent);

            // From here the severity selects one of three branches, and each only raises messages
            // about the event.
            if (cdEVENT_SPECIFIER.cdEVENT_SEVERITY(EventID) == cdEVENT_SEVERITY.cdEVENT_SEVERITY_INFO)
            {
                uint info_event_id = cdEVENT_SPECIFIER.cdEVENT_EVENTID(EventID);

                switch (info_event_id)
                {
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_BATTERY_LEVEL_CHANGED:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING,
                            "cdEVENT_BATTERY_LEVEL_CHANGED (" + pData.ToString() + ")");
                        break;
                    default:
                        break;
                }

                return cdError.CD_OK;
            }

            // Warning-level events first raise a generic warning and then one naming the event;
            // IDs not listed are reported with their hex EventID.
            if (cdEVENT_SEVERITY.cdEVENT_SEVERITY_WARNING == cdEVENT_SPECIFIER.cdEVENT_SEVERITY(EventID))
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                    "cdEVENT_SEVERITY_WARNING");
                uint warning_event_id = cdEVENT_SPECIFIER.cdEVENT_EVENTID(EventID);

                switch (warning_event_id)
                {
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_BATTERY_LEVEL_CHANGED:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_BATTERY_LEVEL_CHANGED (" + pData.ToString() + ")");
                        break;
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_CONNECTION_TIME_OUT:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_CONNECTION_TIME_OUT (" + pData.ToString() + ")");                        
                        break;
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_ACPOWER_CHANGED:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_ACPOWER_CHANGED (" + pData.ToString() + ")");
                        break;
                    default:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "CamCallBackFunc - UNKNOWN WARNING EventID : " + EventID.ToString("X") + " (" + pData.ToString() + ")");
                        break;
                }

                return cdError.CD_OK;
            }

            // Shutdown-severity events are also logged at WARNING level, with their own set of
            // named events.
            if (cdEVENT_SEVERITY.cdEVENT_SEVERITY_SHUTDOWN == cdEVENT_SPECIFIER.cdEVENT_SEVERITY(EventID))
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                    "cdEVENT_SEVERITY_SHUTDOWN");
                uint warning_event_id = cdEVENT_SPECIFIER.cdEVENT_EVENTID(EventID);

                switch (warning_event_id)
                {
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_BATTERY_LEVEL_CHANGED:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_BATTERY_LEVEL_CHANGED (" + pData.ToString() + ")");
                        break;
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_CF_GATE_CHANGED:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_CF_GATE_CHANGED (" + pData.ToString() + ")");
                        break;
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_BATT_COVER_CHANGED:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_BATT_COVER_CHANGED (" + pData.ToString() + ")");
                        break;
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_DIAL_CHANGE:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_DIAL_CHANGE (" + pData.ToString() + ")");
                        break;
                    case cdEVENT_CAMERA_EVENTS.cdEVENT_CONNECTION_TIME_OUT:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "cdEVENT_CONNECTION_TIME_OUT (" + pData.ToString() + ")");
                        break;
                    default:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                            "CamCallBackFunc - UNKNOWN WARNING EventID : " + EventID.ToString("X") + " (" + pData.ToString() + ")");
                        break;
                }

                return cdError.CD_OK;
            }

            // Severities other than info, warning and shutdown return without a further message.
            return cdError.CD_OK;
        }

        /// <summary>
        /// Reads the release control capability property. On failure it raises an error message and
        /// returns 0.
        /// </summary>
        private uint GetReleaseControlCAP()
        {
            uint RelControlCap = 0;

            unsafe
            {
                // The SDK writes the property into this pointer-sized local, so BufferSize is 4 or
                // 8 bytes depending on process bitness. The low 32 bits of that value are then
                // taken as the mask.
                void* PropertyData = null;
                int BufferSize = sizeof(void*);
                uint s = cdAPI.CDGetDevicePropertyData(m_hSource, cdConstants.cdDEVICE_PROPERTY_RELCTRLCAP, &BufferSize, &PropertyData, 0);
                if (s == cdError.CD_OK)
                {
                    RelControlCap = (uint)PropertyData;
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, errorHandler(s));
                }

            }
            return RelControlCap;
        }

        /// <summary>
        /// Reads device property 2 into a 32-byte buffer and turns it into a string. A failed read
        /// returns an empty string without a message.
        /// </summary>
        private string GetModelName()
        {
            int bufferSize = 32;
            string modelName = string.Empty;
            sbyte[] buffer = new sbyte[32];

            unsafe
            {
                fixed (sbyte* pBuffer = buffer)
                {
                    uint s = cdAPI.CDGetDevicePropertyData(m_hSource, 2, &bufferSize, pBuffer, 0);
                    if (s == cdError.CD_OK)
                    {
                        // Bytes are copied until the first zero byte or the end of the buffer, so
                        // a 32-byte name without a terminator is taken whole.
                        for (int i = 0; i < buffer.Length && buffer[i] != 0; i++)
                        {
                            modelName += (char)buffer[i];
                        }
                    }
                }
            }
            return modelName;
        }

        /// <summary>
        /// Mirrors EventCallbackFunction for release events: it forwards a message-only camera
        /// event and always returns CD_OK.
        /// </summary>
        private uint ReleaseCallBackFunc(uint EventID, ref uint pData, uint DataSize, uint Context)
        {
            string info = "release event : ";
            info += stringValueLookUp(cdReleaseEvent.cdRELEASE_EVENT_LIST, EventID);
            // Only for event ID 10 is pData expanded as an SDK status through errorHandler; for
            // other IDs, pData appears only as a decimal number.
            if (EventID == 10)
            {
                info += " : error " + errorHandler(pData);
            }

            info = info + " (" + pData.ToString() + ") #" + EventID.ToString("X");

            ElbeRen.CameraDeviceEventArgs releaseEvent;
            releaseEvent = new ElbeRen.CameraDeviceEventArgs();
            releaseEvent.EventMessage = info;
            FireCameraEvent(releaseEvent);

            return cdError.CD_OK;
        }

        /// <summary>
        /// Reads the maximum zoom positions, the current position and the digital zoom
        /// magnification into fields, each step only after the previous one succeeded. The first
        /// failing status is logged, and the remaining fields keep their earlier values.
        /// </summary>
        private void InitZoom()
        {
            uint s = cdAPI.CDGetMaximumZoomPos(m_hSource, ref m_MaxZoomPos, ref m_MaxOpticalZoomPos);
            if (s == cdError.CD_OK)
            {
                s = cdAPI.CDGetZoomPos(m_hSource, ref m_ZoomPos);
                if (s == cdError.CD_OK)
                {
                    s = cdAPI.CDGetDZoomMagnification(m_hSource, ref m_DZoomPos);
                    if (s == cdError.CD_OK)
                    {
                        return;
                    }
                }
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "SetZoom error: " + s.ToString());
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
        }
        #endregion public Methods

        #region public Camera functions
        /// <summary>
        /// Tears down in the reverse order of Connect: viewfinder, release control, event callback,
        /// then source.
        /// </summary>
        public override void Disconnect()
        {
            uint s = 0;

            // A failing step breaks out with the earlier steps already done. IsConnected stays
            // unchanged and later handles stay set, so a second call repeats every step whose
            // guard is still set.
            do
            {
                if (m_fVFEnd)
                {
                    s = cdAPI.CDTermViewfinder(m_hSource);
                    if (s != cdError.CD_OK)
                    {
                        break;
                    }
                    m_fVFEnd = false;
                }
                // With no open source, only IsConnected is cleared.
                if (m_hSource > 0)
                {
                    s = cdAPI.CDExitReleaseControl(m_hSource);
                    if (s != cdError.CD_OK)
                    {
                        break;
                    }
                    if (m_hCallbackFunction > 0)
                    {
                        s = cdAPI.CDUnregisterEventCallbackFunction(m_hSource, m_hCallbackFunction);
                        if (s != cdError.CD_OK)
                        {
                            break;
                        }
                        m_hCallbackFunction = 0;
                    }
                    s = cdAPI.CDCloseSource(m_hSource);
                    if (s != cdError.CD_OK)
                    {
                        break;
                    }
                    m_hSource = 0;
                }

                IsConnected = false;
                return;
            } while (false);

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Disconnect error: " + s.ToString());
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, errorHandler(s));
        }
        #endregion public Camera functions 

        #region parameters
        /// <summary>
        /// Called once from Connect after InitZoom; each parameter takes its current value and its
        /// allowed values straight from the camera.
        /// </summary>
        private void buildParameterList()
        {
            // zoomer
            DeviceParameter gPar = new DeviceParameter(CANNON_PAR_ZOOM);
            gPar.IsNumericParameter = true;
            gPar.Manual = true;
            gPar.Auto = false;
            gPar.Min = 0;
            // Max is the optical limit, so the digital zoom range read by InitZoom is not offered
            // as part of this parameter.
            gPar.Max = (int)GetMaxZoomPosition();
            gPar.ValueInt = (int)GetCurrentZoomPosition();
            addParameter(gPar);

            // white balance
            DeviceParameter WB_par = new DeviceParameter(CANNON_PAR_WB);
            WB_par.IsNumericParameter = false;
            WB_par.Manual = true;
            WB_par.ValueString = GetCurrentWhiteBalanceSetting();
            WB_par.ValueNameList = GetWhiteBalanceSettingList();
            // Auto is set only when the camera's list holds the exact string "auto".
            if (WB_par.ValueNameList.Contains("auto") | WB_par.ValueNameList.Contains("auto"))
                WB_par.Auto = true;
            else
                WB_par.Auto = false;
            addParameter(WB_par);


            // iso
            DeviceParameter ISO_par = new DeviceParameter(CANNON_PAR_ISO);
            ISO_par.IsNumericParameter = false;
            ISO_par.Manual = true;
            ISO_par.ValueString = GetISOCurrentSpeed();
            ISO_par.ValueNameList = GetISOSpeedArrayList();
            if (ISO_par.ValueNameList.Contains("auto") | ISO_par.ValueNameList.Contains("auto"))
                ISO_par.Auto = true;
            else
                ISO_par.Auto = false;
            addParameter(ISO_par);

            // image type
            DeviceParameter IT_par = new DeviceParameter(CANNON_PAR_IMAGE_TYPE);
            IT_par.IsNumericParameter = false;
            IT_par.Manual = true;
            // ValueNameList comes from GetImageTypeList, whose strings are the same keys as
            // imageTypeTable, so every offered name can be resolved by SetImageType.
            IT_par.ValueNameList = GetImageTypeList();
            IT_par.ValueString = GetImageTypeString();
            addParameter(IT_par);
        }

        /// <summary>
        /// Base parameters are resolved first. Only names present in parameterTabel reach the
        /// device, and each getter refreshes the stored table entry in place from the camera and
        /// returns that same object.
        /// </summary>
        public override DeviceParameter GetParameter(string aParameterName)
        {
            DeviceParameter tPar;

            if ((tPar = GetBaseParameter(aParameterName)) != null)
            {
                return tPar;
            }
            else if (parameterTabel.ContainsKey(aParameterName))
            {
                switch (aParameterName)
                {
                    case CANNON_PAR_ZOOM:
                        tPar = getZoom();
                        break;
                    case CANNON_PAR_ISO:
                        tPar = getISO();
                        break;
                    case CANNON_PAR_WB:
                        tPar = getWB();
                        break;
                    case CANNON_PAR_IMAGE_TYPE:
                        tPar = getImageTypePar();
                        break;
                    default:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING,
                         "Not a valid parameter for this device: " + aParameterName);
                        // Reached for a name that is in the table but has no device getter. A name
                        // absent from the table returns null without a message.
                        tPar = null;
                        break;
                }
                return tPar;
            }
            else
                return null;
        }

        /// <summary>
        /// Base parameters are handled first. The four device names return true whether or not the
        /// device accepted the value, and unknown names return false with a warning.
        /// </summary>
        public override bool SetParameter(DeviceParameter aParameter)
        {
            if (SetBaseParameter(aParameter) == true)
            {
                return true;
            }

            switch (aParameter.ParameterName)
            {
                case CANNON_PAR_ZOOM:
                    // setZoom returns nothing, so the zoom entry is replaced in the table
                    // regardless of the device result. For the other three, replacement waits for
                    // the setter's success.
                    setZoom(aParameter);
                    ReplaceParamterInTable(aParameter);
                    break;
                case CANNON_PAR_ISO:
                    if (setISO(aParameter))
                        ReplaceParamterInTable(aParameter);
                    break;
                case CANNON_PAR_WB:
                    if (setWB(aParameter))
                        ReplaceParamterInTable(aParameter);
                    break;
                case CANNON_PAR_IMAGE_TYPE:
                    if (SetImageType(aParameter))
                        ReplaceParamterInTable(aParameter);
                    break;
                default:
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING,
                      "Not a valid parameter for this device: " + aParameter.ParameterName);

                    return false;
            }
            return true;
        }

        /// <summary>
        /// Turns the display name into its white balance code by reverse lookup and sends it.
        /// Returns false when the value check fails, the name is not in the list or the SDK call
        /// fails.
        /// </summary>
        private bool setWB(DeviceParameter aParameter)
        {
            uint s = 0;

            if (aParameter.checkParameterValue())
            {
                int wbTemp = -1;
                if (cdWBLightSrc.cdWBTypeList.ContainsValue(aParameter.ValueString))
                {
                    wbTemp = (ushort)cdWBLightSrc.cdWBTypeList.ReverseLookup(aParameter.ValueString);
                    // m_WB takes the requested code before the SDK call, so it holds that code
                    // even when the call fails.
                    m_WB = (ushort)wbTemp;
                    s = cdAPI.CDSetWBSetting(m_hSource, m_WB);
                    if (s != cdError.CD_OK)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                            "SetWB error: " + s.ToString("X"));
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                            errorHandler(s));
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes m_WB from the camera and writes its name into the stored white balance entry.
        /// On a read failure it logs and returns null, leaving the entry untouched.
        /// </summary>
        private DeviceParameter getWB()
        {
            uint s = 0;

            s = cdAPI.CDGetWBSetting(m_hSource, ref this.m_WB);
            if (s == cdError.CD_OK)
            {
                DeviceParameter whiteBalancPar;
                whiteBalancPar = (DeviceParameter)parameterTabel[CANNON_PAR_WB];
                whiteBalancPar.ValueString = (string)cdWBLightSrc.cdWBTypeList[m_WB];
                return whiteBalancPar;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "GetWB error: " + s.ToString("X"));
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return null;
        }

        /// <summary>
        /// No status reaches this method; if GetImageTypeString fails, the entry's ValueString
        /// becomes an empty string.
        /// </summary>
        private DeviceParameter getImageTypePar()
        {
            DeviceParameter imageTypePar;
            imageTypePar = (DeviceParameter)parameterTabel[CANNON_PAR_IMAGE_TYPE];
            imageTypePar.ValueString = GetImageTypeString();
            return imageTypePar;
        }

        private bool setISO(DeviceParameter aParameter)
        {
            uint s = 0;
            if (aParameter.checkParameterValue())
            {
                // 2 is the byte size of the ushort ISO code passed to the SDK.
                const uint lenISOtype = 2;
                if (cdISOSpeeds.cdISOSpeedNames.ContainsValue(aParameter.ValueString))
                {
                    // As in setWB, m_ISOSpeed takes the requested code before the device call, so
                    // it also holds a value the camera rejected.
                    m_ISOSpeed = (ushort)cdISOSpeeds.cdISOSpeedNames.ReverseLookup(aParameter.ValueString);
                    s = cdAPI.CDSetRelCamSettingData(m_hSource, cdConstants.cdREL_CAM_SETTING_ISOSPEED, lenISOtype, ref m_ISOSpeed);
                    if (s != cdError.CD_OK)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                            "SetISOSpeed error: " + s.ToString("X"));
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                            errorHandler(s));
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        private DeviceParameter getISO()
        {
            uint s = 0;
            // Used as the in/out buffer size: 2 bytes for the ushort ISO code.
            uint tISOspeed = 2;

            s = cdAPI.CDGetRelCamSettingData(m_hSource, cdConstants.cdREL_CAM_SETTING_ISOSPEED, ref tISOspeed, ref this.m_ISOSpeed);
            if (s == cdError.CD_OK)
            {
                DeviceParameter isoSpeed;
                isoSpeed = (DeviceParameter)parameterTabel[CANNON_PAR_ISO];
                isoSpeed.ValueString = (string)cdISOSpeeds.cdISOSpeedNames[m_ISOSpeed];
                return isoSpeed;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "GetISOSpeed error: " + s.ToString("X"));
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return null;
        }

        /// <summary>
        /// Uses ValueInt as the position once checkParameterValue accepts it. Unlike
        /// SetCurrentZoomPosition, there is no clamp to the optical maximum, and a device failure
        /// is only logged.
        /// </summary>
        private void setZoom(DeviceParameter aParameter)
        {
            uint s = 0;
            if (aParameter.checkParameterValue())
            {
                // m_ZoomPos takes the requested position before CDSetZoomPos, so it holds that
                // value even if the call fails.
                m_ZoomPos = (uint)aParameter.ValueInt;
                s = cdAPI.CDSetZoomPos(m_hSource, m_ZoomPos);
                if (s != cdError.CD_OK)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                        "SetZoom error: " + s.ToString());
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                        errorHandler(s));
                }
            }
        }

        /// <summary>
        /// Refreshes m_ZoomPos and the stored zoom entry from the camera; on a read failure it logs
        /// and returns null.
        /// </summary>
        private DeviceParameter getZoom()
        {
            uint s = 0;
            s = cdAPI.CDGetZoomPos(m_hSource, ref this.m_ZoomPos);
            if (s == cdError.CD_OK)
            {
                DeviceParameter zoom;
                zoom = (DeviceParameter)parameterTabel[CANNON_PAR_ZOOM];
                zoom.ValueInt = (int)m_ZoomPos;
                return zoom;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "SetZoom error: " + s.ToString());
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return null;
        }
        #endregion parameters

        #region specific camera functions
        /// <summary>
        /// Returns the optical maximum read by InitZoom, not m_MaxZoomPos; before Connect it is
        /// zero.
        /// </summary>
        public uint GetMaxZoomPosition()
        {
            return (m_MaxOpticalZoomPos);
        }
        /// <summary>
        /// A failed read logs and returns 0, which callers cannot tell apart from a real position
        /// of 0.
        /// </summary>
        public uint GetCurrentZoomPosition()
        {
            uint s = 0;
            uint zoomPos = 0;

            s = cdAPI.CDGetZoomPos(m_hSource, ref zoomPos);
            if (s == cdError.CD_OK)
            {
                return zoomPos;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
            "GetZoom error: " + s.ToString());
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));

            return zoomPos;
        }
        public void SetCurrentZoomPosition(uint zoomPos)
        {
            uint s = 0;
            // Requests above the optical maximum are logged and clamped. For example, with a
            // maximum of 10, a request of 15 moves to 10, while a request of 7 passes unchanged.
            if (zoomPos > m_MaxOpticalZoomPos)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "SetZoom error: " + zoomPos.ToString() + " > maximum zoom position " + m_MaxOpticalZoomPos.ToString());
                zoomPos = m_MaxOpticalZoomPos;
            }

            s = cdAPI.CDSetZoomPos(m_hSource, zoomPos);
            if (s != cdError.CD_OK)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "SetZoom error: " + s.ToString());
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    errorHandler(s));
            }
        }

        /// <summary>
        /// Takes one picture: stops the viewfinder when needed, triggers the release, has the SDK
        /// deliver the image data to a timestamped JPEG file and loads that file as a Bitmap. Any
        /// failure logs and returns null.
        /// </summary>
        private Bitmap Release()
        {
            uint s = 0;
            uint hImage = 0;

            m_fProgramRelease = true;
            // To release during viewfinder mode, the viewfinder must be stopped first.
            if ((m_RelControlCap & 8) > 0)
            {
                // Reached only when the capability mask from Connect has the 8 bit set. A failed
                // termination leaves s non-OK, which skips the release below.
                if (m_fVFEnd == true)
                {
                    s = cdAPI.CDTermViewfinder(m_hSource);
                    if (s != cdError.CD_OK)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                            "CDTermViewfinder Image grabbing error..");
                    }
                    else
                    {
                        m_fVFEnd = false;
                    }
                }
            }

            // s still holds its initial 0 unless the viewfinder termination ran, so the release
            // happens whenever that termination was not needed or succeeded.
            if (s == cdError.CD_OK)
            {
                hImage = 0;
                ushort relShootingMode = cdConstants.cdRELEASE_SHOOTINGPRO_DEFAULT;

                // The release uses the default shooting mode and the async flag; the hImage output
                // is not read afterwards.
                s = cdAPI.CDRelease(m_hSource, relShootingMode, null, (uint)(IntPtr)m_context, cdRelease.cdRELEASE_ASYNC, ref hImage);

                if (s != cdError.CD_OK)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                        "Camera Handle: " + m_hSource.ToString());

                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                        "CDRelease Image grabbing error..");
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING,
                        "Camera has been resleased: " + DateTime.Now.ToString());
                    cdType.cdReleaseImageInfo aCdReleaseImageInfo;
                    aCdReleaseImageInfo = new cdType.cdReleaseImageInfo();

                    cdType.cdStgMedium aCdStgMedium;
                    aCdStgMedium = new cdType.cdStgMedium();

                    // The medium carries a timestamped .jpg name. After CDGetReleasedData
                    // succeeds, the same name is opened as a Bitmap, so the image must already be
                    // in that file by then.
                    aCdStgMedium.Type = 0;
                    String fileName = getTimeStampFileName() + ".jpg";
                    aCdStgMedium.u.lpszFileName = fileName;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING, "imageFileName: " + fileName);
                    s = cdAPI.CDGetReleasedData(m_hSource, null, 0, cdConstants.cdRELEASE_DATAKIND_IMAGEDATA, ref aCdReleaseImageInfo, ref aCdStgMedium);
                    if (s != cdError.CD_OK)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, 
                            "Image grabbing error..1  Error: " + s.ToString("X"));
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING,
                            "Image grabbed: " + aCdReleaseImageInfo.DataSize.ToString() +
                            "  " + aCdReleaseImageInfo.DataType.ToString());
                        // A Bitmap built from a file keeps that file locked until the Bitmap is
                        // disposed, so whoever ends up holding the event data decides when the
                        // file can be moved or deleted.
                        Bitmap aImage = new Bitmap(fileName);
                        m_fProgramRelease = false;
                        return aImage;
                    }
                }
            }

            // Every failed path ends here, and the single status s is both logged in hex and
            // expanded through errorHandler.
            m_fProgramRelease = false;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "Image grabbing error...  error: " + s.ToString("X"));
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return null;
        }

        public void getDevicePropeties()
        {
        }
        #endregion specific camera functions

        #region ISO
        /// <summary>
        /// Walks the camera's release setting kinds until it finds the ISO one, reads the current
        /// ISO code, then enumerates every allowed ISO code into a code-to-name table. Codes
        /// without a name get "(Error)".
        /// </summary>
        public Hashtable GetISOSpeedList()
        {
            uint s = 0;
            uint hRelCamSettingKind = 0;
            uint hDataType = 0;
            uint dataType = cdConstants.cdREL_CAM_SETTING_ISOSPEED;
            ushort isoSpeedBuffer = 0xFFFF;
            ushort isoSpeedValue = 0xFFFF;
            cdType.cdRelCamSettingStruct cdRelCamSetting = new cdType.cdRelCamSettingStruct();
            Hashtable isoSpeedList = new Hashtable();

            if ((s = cdAPI.CDEnumRelCamSettingReset(m_hSource, ref hRelCamSettingKind)) == cdError.CD_OK)
            {
                bool failed = false;

                while ((s = cdAPI.CDEnumRelCamSettingNext(hRelCamSettingKind, ref cdRelCamSetting)) == cdError.CD_OK)
                {
                    // Only the ISO kind is processed, and the break after it ends the outer
                    // enumeration, so later kinds are never visited.
                    if (cdRelCamSetting.SettingID == dataType)
                    {
                        UInt32 isoBufferSize = 2;
                        s = cdAPI.CDGetRelCamSettingData(m_hSource, dataType, ref isoBufferSize, ref isoSpeedBuffer);
                        if (s != cdError.CD_OK)
                        {
                            failed = true;
                            break;
                        }

                        if ((s = cdAPI.CDEnumRelCamSettingDataReset(m_hSource, dataType, ref hDataType, ref isoBufferSize)) != cdError.CD_OK)
                        {
                            failed = true;
                            break;
                        }

                        // Values are enumerated only when the SDK reports a 2-byte size, matching
                        // the ushort read into isoSpeedValue; any other size leaves the table
                        // empty.
                        if (isoBufferSize == 2)
                        {
                            while ((s = cdAPI.CDEnumRelCamSettingDataNext(hDataType, isoBufferSize, ref isoSpeedValue)) == cdError.CD_OK)
                            {
                                String isoDescription;
                                if (cdISOSpeeds.cdISOSpeedNames.Contains(isoSpeedValue))
                                {
                                    isoDescription = (string)cdISOSpeeds.cdISOSpeedNames[isoSpeedValue];
                                }
                                else
                                {
                                    isoDescription = "(Error)";
                                }
                                // Hashtable.Add throws ArgumentException if the SDK yields the
                                // same code twice.
                                isoSpeedList.Add(isoSpeedValue, isoDescription);
                            }

                        }

                        s = cdAPI.CDEnumRelCamSettingDataRelease(hDataType);
                        hDataType = 0;
                        if (s != cdError.CD_OK)
                        {
                            failed = true;
                        }
                        break;
                    }
                }

                // If no ISO kind exists, the loop ends on a non-OK status but failed stays false.
                // The enumeration is then released and an empty table is returned without an error
                // message.
                if (!failed)
                {
                    // As a side effect, m_ISOSpeed takes the current camera code; if no ISO kind
                    // was found, it becomes the initial 0xFFFF.
                    m_ISOSpeed = isoSpeedBuffer;

                    s = cdAPI.CDEnumRelCamSettingRelease(hRelCamSettingKind);
                    hRelCamSettingKind = 0;
                    if (s == cdError.CD_OK)
                    {
                        return isoSpeedList;
                    }
                }
            }

            // Handles are zeroed after a successful release, so only enumerations still open after
            // a failure are released here.
            if (hDataType > 0)
            {
                cdAPI.CDEnumRelCamSettingDataRelease(hDataType);
            }
            if (hRelCamSettingKind > 0)
            {
                cdAPI.CDEnumRelCamSettingRelease(hRelCamSettingKind);
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));

            return isoSpeedList;
        }

        /// <summary>
        /// Only the names are kept. Hashtable.Values has no defined order, so the list need not
        /// follow the ISO codes.
        /// </summary>
        public ArrayList GetISOSpeedArrayList()
        {
            Hashtable isoSpeedHashTable = GetISOSpeedList(); 
            ArrayList ISOs = new ArrayList(isoSpeedHashTable.Values);
            return ISOs;
        }

        /// <summary>
        /// Sends the current m_ISOSpeed code to the camera; a failure is only logged.
        /// </summary>
        private void SetISOSpeed()
        {
            UInt32 isoBufferSize = 2;
            uint s = cdAPI.CDSetRelCamSettingData(m_hSource, cdConstants.cdREL_CAM_SETTING_ISOSPEED, isoBufferSize, ref m_ISOSpeed);
            if (s != cdError.CD_OK)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "SetISOSpeed error: " + s.ToString("X"));
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    errorHandler(s));
            }
        }

        /// <summary>
        /// Returns the name of the current ISO code, or "(Error)" when the read fails or the code
        /// has no name.
        /// </summary>
        public String GetISOCurrentSpeed()
        {
            UInt32 isoBufferSize = 2;
            ushort curISOspeed = 0;
            String speedAsString = "(Error)";

            uint s = cdAPI.CDGetRelCamSettingData(m_hSource, cdConstants.cdREL_CAM_SETTING_ISOSPEED, ref isoBufferSize, ref curISOspeed);
            if (s == cdError.CD_OK)
            {
                if (cdISOSpeeds.cdISOSpeedNames.Contains(curISOspeed))
                {
                    speedAsString = (string)cdISOSpeeds.cdISOSpeedNames[curISOspeed];
                }
                else
                {
                    speedAsString = "(Error)";
                }

                return speedAsString;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "GetISOSpeed: " + s.ToString("X"));
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return speedAsString;
        }
        #endregion ISO

        #region image size
        /// <summary>
        /// Asks for the number of supported sizes, then calls CDEnumSupportedImageSizeNext that
        /// many times and copies each width and height into the returned list. On failure it
        /// releases the enumeration, logs and returns whatever was collected.
        /// </summary>
        public ArrayList GetImageSizeList()
        {
            uint s = 0;
            uint hSupImgSizeKind = 0;
            uint SupImageSize = 0;
            ImageSize imageSize = new ImageSize();
            cdType.cdImageSizeSpec imageSizeSpecList = new cdType.cdImageSizeSpec();
            ArrayList imageSizeList = new ArrayList();

            if ((s = cdAPI.CDEnumSupportedImageSizeReset(m_hSource, 0, ref hSupImgSizeKind)) == cdError.CD_OK)
            {
                if ((s = cdAPI.CDGetSupportedImageSizeCount(hSupImgSizeKind, ref SupImageSize)) == cdError.CD_OK)
                {
                    for (int i = 0; i < SupImageSize; i++)
                    {
                        s = cdAPI.CDEnumSupportedImageSizeNext(hSupImgSizeKind, ref imageSizeSpecList);
                        imageSize.Height = imageSizeSpecList.Size.Height;
                        imageSize.Width = imageSizeSpecList.Size.Width;
                        imageSizeList.Add(imageSize);
                    }

                    s = cdAPI.CDEnumSupportedImageSizeRelease(hSupImgSizeKind);
                    hSupImgSizeKind = 0;
                    if (s == cdError.CD_OK)
                    {
                        return imageSizeList;
                    }
                }
            }

            if (hSupImgSizeKind > 0)
            {
                cdAPI.CDEnumSupportedImageSizeRelease(hSupImgSizeKind);
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return imageSizeList;
        }
        #endregion image size

        #region imageType
        

        /// <summary>
        /// Lists the display names of every supported size and quality pair. GetImageTypeMap runs
        /// the same enumeration, so the two produce the same strings as long as the camera reports
        /// the same pairs.
        /// </summary>
        private ArrayList GetImageTypeList()
        {
            uint s = 0;
            uint hAttribute = 0;
            ushort CompQuality = 0;
            ushort ImageSize = 0;
            uint NumberImageSizes = 0;
                    
            ArrayList imageAttributeList = new ArrayList();

            if ((s = cdAPI.CDEnumImageFormatAttributeReset(m_hSource, ref hAttribute)) == cdError.CD_OK)                    
            {
                if ((s = cdAPI.CDGetImageFormatAttributeCount(hAttribute, ref NumberImageSizes)) == cdError.CD_OK)              
                {
                    for (int i = 0; i < NumberImageSizes; i++)                    
                    {
                        s = cdAPI.CDEnumImageFormatAttributeNext(hAttribute, ref CompQuality, ref ImageSize);
                
                        // Each pair is formatted by ImageType2String, so a code missing from its
                        // lookup table shows up as an "(Error)" part.
                        imageAttributeList.Add(ImageType2String(CompQuality,ImageSize)); 
                    }

                    s = cdAPI.CDEnumImageFormatAttributeRelease(hAttribute);
                    hAttribute = 0;
                    if (s == cdError.CD_OK)
                    {
                        return imageAttributeList;
                    }
                }
            }

            if (hAttribute > 0)
            {
                cdAPI.CDEnumImageFormatAttributeRelease(hAttribute);
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));

            return imageAttributeList;
        } // end GetImageTypeList

        /// <summary>
        /// Builds the name-to-codes table that SetImageType resolves against, keyed by the same
        /// strings GetImageTypeList shows.
        /// </summary>
        private Hashtable GetImageTypeMap()
        {
            uint s = 0;
            uint hAttribute = 0;
            ushort CompQuality = 0;
            ushort ImageSize = 0;
            uint NumberImageSizes = 0;

            Hashtable imageTypeTable = new Hashtable();

            if ((s = cdAPI.CDEnumImageFormatAttributeReset(m_hSource, ref hAttribute)) == cdError.CD_OK)
            {
                if ((s = cdAPI.CDGetImageFormatAttributeCount(hAttribute, ref NumberImageSizes)) == cdError.CD_OK)
                {
                    for (int i = 0; i < NumberImageSizes; i++)
                    {
                        s = cdAPI.CDEnumImageFormatAttributeNext(hAttribute, ref CompQuality, ref ImageSize);

                        // Hashtable.Add throws ArgumentException when two pairs give the same
                        // string. For example, two pairs whose codes are all missing from the
                        // lookup tables both become "(Error) (Error)".
                        imageTypeTable.Add(ImageType2String(CompQuality,ImageSize), new ImageType(ImageSize,CompQuality)); 
                    }

                    s = cdAPI.CDEnumImageFormatAttributeRelease(hAttribute);
                    hAttribute = 0;
                    if (s == cdError.CD_OK)
                    {
                        return imageTypeTable;
                    }
                }
            }

            if (hAttribute > 0)
            {
                cdAPI.CDEnumImageFormatAttributeRelease(hAttribute);
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));

            return imageTypeTable;
        } // end GetImageTypeMap

        /// <summary>
        /// Joins the size name and the quality name with a space, using "(Error)" for any code
        /// missing from its table. A size named S and a quality named Q give "S Q".
        /// </summary>
        private string ImageType2String(ushort compQuality, ushort imageSize)
        {
            string stringRepresentation;
            string _CompQuality;
            if (cdCompQuality.cdQualities.Contains(compQuality))
            {
                _CompQuality = (string)cdCompQuality.cdQualities[compQuality];
            }
            else
            {
                _CompQuality = "(Error)";
            }
            string _ImageSize;
            if (cdImageSize.cdImageSizes.Contains(imageSize))
            {
                _ImageSize = (string)cdImageSize.cdImageSizes[imageSize];
            }
            else
            {
                _ImageSize = "(Error)";
            }
                    
            stringRepresentation = _ImageSize + " " + _CompQuality;

            return stringRepresentation;
        }

        private string ImageType2String(ImageType anImageType)
        {
            string stringRepresentation = ImageType2String(anImageType.quality, anImageType.size);
            return stringRepresentation;
        }
                
        private bool SetImageType(DeviceParameter aParameter)
        {
            // The value must be a key produced by GetImageTypeMap. An unknown name yields null,
            // and is rejected.
            object entry = imageTypeTable[aParameter.ValueString];
            if (entry == null)
            {
                return false;
            }
            ImageType aImageType = (ImageType)entry;
            // The stored pair is passed quality first, the order CDSetImageFormatAttribute takes
            // them.
            return SetImageType(aImageType.quality, aImageType.size);
        }

        /// <summary>
        /// Returns true only when the SDK accepts the pair; otherwise it logs and returns false.
        /// </summary>
        private bool SetImageType(ushort tempCompQuality, ushort tempImageSize)
        {
            uint s = 0;
            s = cdAPI.CDSetImageFormatAttribute(m_hSource, tempCompQuality, tempImageSize);

            if (s == cdError.CD_OK)
            {
                return true;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "SetImageType error: " + s.ToString("X"));
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));

            return false;
        }
      
        /// <summary>
        /// Returns "" when the read fails. Otherwise the string has the same format as the
        /// imageTypeTable keys, so a read-back value can go straight to SetImageType.
        /// </summary>
        public String GetImageTypeString()
        {
            String imageTypeString = "";

            ushort tempCompQuality = 0xFFFF;
            ushort tempImageSize = 0xFFFF;

            uint s = cdAPI.CDGetImageFormatAttribute(m_hSource, ref tempCompQuality, ref tempImageSize);
            if (s == cdError.CD_OK)
            {
                imageTypeString = ImageType2String(tempCompQuality, tempImageSize);
                return imageTypeString;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                "GetImageTypeString error: " + s.ToString("X"));
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return imageTypeString;
        }
        #endregion imageType

        #region White balance
        /// <summary>
        /// Uses the same count-then-next enumeration as the image lists and maps each white balance
        /// code to its name, or "(Error)" if the code is unknown.
        /// </summary>
        public ArrayList GetWhiteBalanceSettingList()
        {
            uint s = 0;
            uint hWBSettingKind = 0;
            uint NumberWBLightSources = 0;
            ushort WBsetting = cdConstants.cdWB_LIGHTSRC_NONE;
            ArrayList WBLightSourceList = new ArrayList();

            if ((s = cdAPI.CDEnumWBSettingReset(m_hSource, ref hWBSettingKind)) == cdError.CD_OK)
            {
                if ((s = cdAPI.CDGetWBSettingCount(hWBSettingKind, ref NumberWBLightSources)) == cdError.CD_OK)
                {
                    for (int i = 0; i < NumberWBLightSources; i++)
                    {
                        String lightSourceName;
                        s = cdAPI.CDEnumWBSettingNext(hWBSettingKind, ref WBsetting);

                        if (cdWBLightSrc.cdWBTypeList.Contains(WBsetting))
                        {
                            lightSourceName = (string)(cdWBLightSrc.cdWBTypeList[WBsetting]);
                        }
                        else
                        {
                            lightSourceName = "(Error)";
                        }

                        WBLightSourceList.Add(lightSourceName);
                    }

                    s = cdAPI.CDEnumWBSettingRelease(hWBSettingKind);
                    hWBSettingKind = 0;
                    if (s == cdError.CD_OK)
                    {
                        return WBLightSourceList;
                    }
                }
            }

            if (hWBSettingKind > 0)
            {
                cdAPI.CDEnumWBSettingRelease(hWBSettingKind);
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                errorHandler(s));
            return WBLightSourceList;
        }

        /// <summary>
        /// Returns null after logging when the read fails. A code without a name returns "Error",
        /// without the parentheses the other lookups use.
        /// </summary>
        public string GetCurrentWhiteBalanceSetting()
        {
            uint s = 0;

            ushort _wb = cdConstants.cdWB_LIGHTSRC_NONE;
            s = cdAPI.CDGetWBSetting(m_hSource, ref _wb);
            if (s != cdError.CD_OK)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "ERROR GetCurrentWhiteBalanceSetting, CDGetWBSetting");
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    errorHandler(s));
                return null;
            }
            string result = "Error";
            if (cdWBLightSrc.cdWBTypeList.Contains(_wb))
            {
                result = (string)(cdWBLightSrc.cdWBTypeList[_wb]);
            }
            return result;
        }
        #endregion White balance

        #region toString

        /// <summary>
        /// Builds a message from the component part of the status and, for specific errors, its
        /// specific part, both looked up in cdERROR_LIST. A part missing from the list appears as
        /// "(n) UNKNOWN CODE".
        /// </summary>
        public static string errorHandler(uint errorID)
        {
            string errLog = "ERROR, Component: " + stringValueLookUp(cdError.cdERROR_LIST, cdError.getErrorComponentID(errorID));
            if (cdError.isErrorSpecific(errorID))
            {
                errLog += " : " + stringValueLookUp(cdError.cdERROR_LIST, cdError.getSpecificErrorID(errorID));
            }
            else
            {
                errLog += " : unspecific error";
            }
            return errLog;
        }
        #endregion ToString

        #region helper
        /// <summary>
        /// Pairs the size and quality codes of one image type; these pairs are the values stored in
        /// imageTypeTable.
        /// </summary>
        struct ImageType
        {
            public UInt16 size;
            public UInt16 quality;

            public ImageType(UInt16 aSize, UInt16 aQuality)
            {
                size = aSize;
                quality = aQuality;
            }
        }
        #endregion helper
        #region streaming
        /// <summary>
        /// starts the streaming thread.
        /// </summary>
        private void startStreamingThread()
        {
            // The flag is set before the thread starts so the worker's first loop check passes.
            streamingActive = true;
            // A thread in the Stopped state cannot be started again, so it is replaced before
            // Start.
            if (streamingThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                setupStreamingThread();
            }
            streamingThread.Start();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING, "Streaming thread started.");
        }

        /// <summary>
        /// stops the streaming thread.
        /// </summary>
        private void stopStreamingThread()
        {
            // Clearing the flag lets the worker leave after its current GrabImage(1). Join then
            // waits, which can take as long as one full grab.
            streamingActive = false;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING, "Streaming thread stopping.");
            streamingThread.Join();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.EVERYTHING, "Streaming thread stopped.");
        }

        /// <summary>
        /// setting up the streaming thread.
        /// </summary>
        private void setupStreamingThread()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.INFO, "Setting up the streaming thread.");
            streamingThreadEntryPoint = streamingWorker;
            streamingThread = new System.Threading.Thread(streamingThreadEntryPoint);
            streamingThread.Name = "StreamingThread";
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.INFO, "Setting up the streaming thread finished.");
        }
        /// <summary>
        /// Runs on the streaming thread and takes one image per pass through GrabImage(1) until the
        /// flag is cleared, so CDAFLock is called again on every pass.
        /// </summary>
        private void streamingWorker()
        {
            while (streamingActive)
            {
                GrabImage(1);

                // After the 5th and 10th successful images, the count is logged. A failed grab
                // leaves the count unchanged, so the same count can be logged on consecutive
                // passes, including 0 before the first success.
                if (sessionImageCount % imageCounterMessageDisplayIntervall == 0)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.INFO, sessionImageCount + " images taken in this session.");

                }
            }
        }
        #endregion streaming

        #region toString utility
        /// <summary>
        /// Shared by the event and error formatters; a missing key becomes text rather than an
        /// exception, for example key 7 gives "(7) UNKNOWN CODE".
        /// </summary>
        private static string stringValueLookUp(BidirHashtable table, object key)
        {
            string value;
            if (table.Contains(key))
            {
                value = (string)table[key];
            }
            else
            {
                value = "(" + key.ToString() + ") UNKNOWN CODE";
            }
            return value;
        }
        #endregion toString utility
    }
}
