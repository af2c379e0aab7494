/*
 * Drives a camera through the PSRecAPI SDK: it connects, exposes camera settings as named device
 * parameters, and releases the shutter to save each image as a JPEG file. Connect creates the
 * camera object, registers two callbacks, connects, starts release control, sets the capture
 * transfer mode, and builds the parameter list from the camera's property descriptions. GrabImage
 * releases the shutter and waits for the event callback to deliver the new object handle. It then
 * asks the SDK for that image, and the SDK feeds it in chunks to the data callback, which writes
 * the file. Parameter reads and writes go through small helpers that move one byte or one UInt16
 * between the camera and lookup tables mapping codes to display names. Every SDK status lands in
 * the shared err field and is passed to HandleError, which reports it without throwing, so each
 * sequence carries on after a failure.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

using static DeviceLib.ZenriLix.PSRecType;

using ElbeRen;

namespace DeviceLib.ZenriLix
{
    using prError = PSRecConstants.prError;

    /// <summary>
    /// Camera device built on the SDK's camera handle; the base class supplies the parameter table,
    /// the settings group and the connection flag this class fills in.
    /// </summary>
    public class ZenriLixCameraDevice : CameraDevice
    {
        /// <summary>
        /// Status of the most recent SDK call; each method that calls the SDK overwrites it, and
        /// GrabImage also reads it to decide whether to wait for the release event.
        /// </summary>
        private uint err = 0;
        /// <summary>
        /// Handle written by PR_CreateCameraObject in Connect and passed to every later SDK call
        /// until Disconnect destroys it.
        /// </summary>
        private uint camHandle;


        /// <summary>
        /// The callback delegates are held in fields so they stay reachable while native code holds
        /// them as function pointers; a delegate that only lived in a local could be
        /// garbage-collected while the SDK still calls it.
        /// </summary>
        private PSRecAPI.PR_EventCallbackFunction   eventCallbackFunction;
        private PSRecAPI.prGetFileDataCB dataCallbackFunction;

        /// <summary>
        /// Handed by reference to PR_CreateCameraObject in Connect, so it is assigned through
        /// DeviceInfo before Connect is called.
        /// </summary>
        private prDeviceInfoTable deviceInfo;
        

        /// <summary>
        /// These names are both the keys in the parameter table and the cases GetParameter and
        /// SetParameter switch on, so a renamed constant changes the key stored in the table and
        /// the case that matches it.
        /// </summary>
        public const string CANNON_SHOOTING_MODE = "Shooting mode";
        public const string CANNON_IMAGE_SIZE = "Image Size";
        public const string CANNON_TIME_VALUE = "Time value";
        public const string CANNON_APERTURE_VALUE = "Aperture value";
        public const string CANNON_WHITE_BALANCE = "White balance";
        public const string CANNON_ISO = "ISO";
        public const string CANNON_ZOOM = "Zoom";

        /// <summary>
        /// Set by the event callback, on the SDK's thread, when a full-view release event arrives.
        /// GrabImage clears it before each release and waits for it before passing it to
        /// PR_RC_GetReleasedData, so it names the image just released.
        /// </summary>
        volatile uint g_ObjectHandle;


        /// <summary>
        /// Open only between the header and termination messages of one transfer; the data callback
        /// creates, writes and closes them across separate calls.
        /// </summary>
        FileStream fStream;
        BinaryWriter bwriter;



        /// <summary>
        /// Kept in fields so updateApertureParameter and updateTimeParameter can refresh the same
        /// objects that buildParameterList added to the table.
        /// </summary>
        private DeviceParameter timeValuePar;
        private DeviceParameter apertureValuePar;

        /// <summary>
        /// Only records the settings group; no SDK call is made until Connect.
        /// </summary>
        public ZenriLixCameraDevice(string deviceName) :
            base(deviceName)
        {
            base.settingsGroupDevice = Settings.GROUP_DEVICE_CANON_PS_REC;
        }

        public prDeviceInfoTable DeviceInfo
        {
            get { return deviceInfo; }
            set { this.deviceInfo = value; }
        }



        /// <summary>
        /// Takes one picture and saves it through MyGetFileDataFunctionSaveImage, which
        /// PR_RC_GetReleasedData calls with the image data before this method returns.
        /// </summary>
        public override void GrabImage()
        {
            g_ObjectHandle = 0;
            err = PSRecAPI.PR_RC_Release(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_RC_Release", err);
            }

            
            // g_ObjectHandle comes from the release event, so it is waited for (up to 60 s, twice
            // the longest 30'' exposure) before this call; if it never comes, 0 is requested and
            // the SDK's error is reported.
            for (int i = 0; i < 600 && err == (uint)prError.prERR_NONE && g_ObjectHandle == 0; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // If PR_RC_Release failed, err is already non-zero, so the wait loop above exits at
            // once. The 500000 passed here matches the size of the buffer that
            // MyGetFileDataFunctionSaveImage copies each chunk into.
            err = PSRecAPI.PR_RC_GetReleasedData(camHandle, g_ObjectHandle, prptpEventCode.prPTP_FULL_VIEW_RELEASED, 500000, 0, dataCallbackFunction);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_RC_GetReleasedData", err);
            }

        }

        /// <summary>
        /// Data callback for PR_RC_GetReleasedData, registered in Connect. The SDK calls it once
        /// with a header message, then with data chunks, then with a termination message. The file
        /// opened on the header is reused by every chunk and closed on termination.
        /// </summary>
        private uint MyGetFileDataFunctionSaveImage(uint CameraHandle, uint ObjectHandle, uint Context, ref prProgress pProgress)
        {

            try
            {
                // Messages other than these three are ignored and reported as success.
                switch (pProgress.lMessage)
                {
                        // header
                    case prProgressMsg.prMSG_DATA_HEADER:

                        // generate file path
                        string path = getTimeStampFileName() + ".jpg";
                        
                        // open file
                        fStream = new FileStream(path,FileMode.CreateNew);
                        // FileMode.CreateNew throws an IOException if a file with this timestamp
                        // name already exists. The catch below handles it and the transfer returns
                        // 5.
                        bwriter = new BinaryWriter(fStream);


                        break;

                        // data
                    case prProgressMsg.prMSG_DATA:

                        // A data chunk that arrives without a preceding header, or after a failed
                        // open, is skipped because no writer exists.
                        if (bwriter != null)
                        {
                            // seek position of data
                            bwriter.Seek((int)pProgress.lOffset, SeekOrigin.Begin);

                            // generate pointer form uint at end of data struct
                            IntPtr value = new IntPtr(pProgress.pbData);

                            // copy data to byte array
                            byte[] buffer = new byte[500000];
                            // A fixed 500000 bytes are copied from pbData, but only the first
                            // lLength bytes are written. For example, a chunk with lOffset 1000000
                            // and lLength 300000 writes bytes 0 to 299999 of the buffer at file
                            // position 1000000.
                            Marshal.Copy(value, buffer, 0, buffer.Length);

                            // write data to file
                            bwriter.Write(buffer, 0, (int)pProgress.lLength);
                        }

                        break;

                        // termination
                    case prProgressMsg.prMSG_TERMINATION:

                        // Closing the writer and then the stream and nulling both fields keeps a
                        // later data message from writing to a closed file.
                        if (bwriter != null)
                        {
                            (bwriter).Close();
                            (fStream).Close();

                            fStream = null;
                            bwriter = null;

                        }

                        break;

                    default:
                        break;

                }   // end switch
            }
            catch (System.SystemException)
            {
                // clean up
                if (bwriter != null)
                {
                    (bwriter).Close();
                    (fStream).Close();
                    fStream = null;
                    bwriter = null;
                }

                // Any SystemException, including IO and marshalling errors, closes a half-written
                // file and returns 5 to the SDK instead of prERR_NONE.
                return 5;
            }

            // prERR_NONE tells the SDK to keep delivering messages.
            return (uint)prError.prERR_NONE;


    }


    private uint MyGetFileDataFunction(uint CameraHandle, uint ObjectHandle, uint Context, ref prProgress pProgress)
    {

        if (pProgress.lMessage == prProgressMsg.prMSG_DATA)
        {

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Progress[%] =  " + pProgress.lPercentComplete);
        }
        return (uint)prError.prERR_NONE;

    }

        /// <summary>
        /// Captures numberOfImages pictures one after another, each finishing its release, wait and
        /// download before the next starts; zero or a negative count takes none.
        /// </summary>
        public override void GrabImage(int numberOfImages)
        {

            for (int i = 0; i < numberOfImages; i++)
            {
                GrabImage();
            }

        }

        /// <summary>
        /// Capturing with a message is not available for this device and always throws
        /// NotSupportedException.
        /// </summary>
        public override void GrabImage(string aMessage)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Connects and prepares the camera. The steps run in a fixed order: create object,
        /// callbacks, connect, device info, release control, transfer mode, parameter list. A
        /// failing step is reported and the following steps still run.
        /// </summary>
        public override void Connect()
        {
            System.Threading.Thread.Sleep(100);

            // Fills camHandle from deviceInfo; every later call in this method uses that handle.
            err = PSRecAPI.PR_CreateCameraObject(ref deviceInfo, ref camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_CreateCameraObject", err);
            }

            // callback functions
            this.eventCallbackFunction = new PSRecAPI.PR_EventCallbackFunction(MyEventCallbackFunction);
            // Both delegates are created before PR_SetEventCallBack so release events can reach
            // MyEventCallbackFunction as soon as the camera is connected.
            this.dataCallbackFunction = new PSRecAPI.prGetFileDataCB(MyGetFileDataFunctionSaveImage);


            // The 0 is the context value the SDK passes back to the callback as Context.
            err = PSRecAPI.PR_SetEventCallBack(camHandle, 0, eventCallbackFunction);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_SetEventCallBack", err);
            }

            err = PSRecAPI.PR_ConnectCamera(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_ConnectCamera", err);
            }

            // The size goes in as the 20 KiB buffer capacity and is passed by reference, so the
            // SDK can write back the size it used; it is reset before the second PR_GetDeviceInfo
            // call.
            uint deviceInfoSize = 20 * 1024;
            byte[] deviceInfoBuffer = new byte[deviceInfoSize];

            err = PSRecAPI.PR_GetDeviceInfo(camHandle, ref deviceInfoSize, deviceInfoBuffer);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_GetDeviceInfo", err);
            }

            uint dataSize = 100;
            byte[] data = new byte[dataSize];

            // Release control has to be active before the capture transfer mode is set and before
            // GrabImage can call PR_RC_Release; Disconnect ends it again.
            err = PSRecAPI.PR_InitiateReleaseControl(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_InitiateReleaseControl", err);
            }

            deviceInfoSize = 20 * 1024;
            // Device information is read again after release control starts; the result in
            // deviceInfoBuffer is not decoded here.
            err = PSRecAPI.PR_GetDeviceInfo(camHandle, ref deviceInfoSize, deviceInfoBuffer);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_GetDeviceInfo", err);
            }
            // dataSize goes in as the capacity of data (100) and comes back as the property's
            // size, which the next read reuses unchanged.
            err = PSRecAPI.PR_GetDevicePropValue(camHandle, prptpDevicePropCode.prPTP_DEV_PROP_CAPTURE_TRANSFER_MODE, ref dataSize, data);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_GetDevicePropValue", err);
            }

            // Only the first byte is overwritten with 2. The size argument is also 2, so the
            // second byte sent is whatever the preceding read left in data.
            data[0] = 2;
            err = PSRecAPI.PR_SetDevicePropValue(camHandle, prptpDevicePropCode.prPTP_DEV_PROP_CAPTURE_TRANSFER_MODE, 2, data);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_SetDevicePropValue", err);
            }

            System.Threading.Thread.Sleep(100);
            // The value is read back after a 100 ms pause; nothing checks that it took the new
            // value.
            err = PSRecAPI.PR_GetDevicePropValue(camHandle, prptpDevicePropCode.prPTP_DEV_PROP_CAPTURE_TRANSFER_MODE, ref dataSize, data);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_GetDevicePropValue", err);
            }

            System.Threading.Thread.Sleep(100);
            // The parameter list is built before IsConnected is set, and the XML settings are
            // applied last, once the parameters exist in the table.
            buildParameterList();
            IsConnected = true;
            setParametersFromXMLfile();

        }

        /// <summary>
        /// Event callback registered in Connect. It copies the event, records the object handle of
        /// a full-view release for GrabImage, and reports each event as a message. It always
        /// returns prERR_NONE.
        /// </summary>
        private uint MyEventCallbackFunction(uint CameraHandle, uint Context, ref EVENT_GENERIC_CONTAINER pEventData)
        {
            EVENT_GENERIC_CONTAINER genericEvent = pEventData;

            // remebemr what is the latest capture
            if (genericEvent.Code == (ushort) prptpEventCode.prPTP_FULL_VIEW_RELEASED)
            {
                // The first event parameter is the object handle GrabImage passes to
                // PR_RC_GetReleasedData; its 60 s wait ends as soon as this is non-zero.
                g_ObjectHandle = genericEvent.Parameter[0];

            }
  


            // The handle is recorded before this switch, so reporting never delays GrabImage's
            // wait.
            switch (genericEvent.Code)
            {
                case (ushort)PSRecType.prptpEventCode.prCAL_SHUTDOWN:  // 0xD001
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: Shut Down");
                    break;
                case (ushort)PSRecType.prptpEventCode.prPTP_ABORT_PC_EVF:  // 0xC006
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: Abort PC EVF");
                    break;
                case (ushort)PSRecType.prptpEventCode.prPTP_FULL_VIEW_RELEASED:  // 0xC008
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: ReleaseComplete (Full view)");
                    break;
                case (ushort)PSRecType.prptpEventCode.prPTP_THUMBNAIL_RELEASED:  // 0xC009
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: ReleaseComplete (Thumbnail)");
                    break;
                case (ushort)PSRecType.prptpEventCode.prPTP_CAPTURE_COMPLETE:  // 0x400D
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: capture complete");
                    break;
                case (ushort)PSRecType.prptpEventCode.prPTP_PUSHED_RELEASE_SW:  // 0xC00B
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: ReleaseOn");
                    break;
                case (ushort)PSRecType.prptpEventCode.prPTP_DEVICE_PROP_CHANGED:  // 0x4006
                case (ushort)PSRecType.prptpEventCode.prPTP_RC_PROP_CHANGED:  // 0xC00C
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: Change By UI");
                    break;
                default:
                    // Unknown codes are shown in hex with their enum name; Enum.GetName returns
                    // null for a code the enum lacks, and concatenating it adds nothing to the
                    // text.
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event: Code = " + genericEvent.Code.ToString("X") + " " + System.Enum.GetName(typeof(PSRecType.prptpEventCode), genericEvent.Code));

                    break;
            }

            return (uint)prError.prERR_NONE;
        }

        private uint standartEventCallBackFct(uint CameraHandle, uint Context, ref uint pEventData)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Camera Event (" + this.deviceName + ") context: " + Context  + " eventData: " + pEventData);
            return (uint)prError.prERR_NONE;
        }

        public override void startStreaming()
        {
            throw new NotSupportedException();
        }
        public override void stopStreaming()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tears down in the reverse order of Connect: release control, connection, event callback,
        /// camera object. Every step is tried even if one fails, and IsConnected is cleared at the
        /// end regardless.
        /// </summary>
        public override void Disconnect()
        {

            err = PSRecAPI.PR_TerminateReleaseControl(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_TerminateReleaseControl", err);
            }

            err = PSRecAPI.PR_DisconnectCamera(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_DisconnectCamera", err);
            }

            err = PSRecAPI.PR_ClearEventCallBack(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_ClearEventCallBack", err);
            }

            err = PSRecAPI.PR_DestroyCameraObject(camHandle);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_DestroyCameraObject", err);
            }

            IsConnected = false;

        }

        /// <summary>
        /// Looks the name up in the base parameters first, then in this device's table. A match
        /// among the seven camera names is refreshed from the camera before it is returned. A name
        /// absent from the table returns null silently. A name in the table but not handled here is
        /// reported and returns null.
        /// </summary>
        public override DeviceParameter GetParameter(string aParameterName)
        {

            DeviceParameter par;

            // call parent to look for base methods first
            if ((par = base.GetBaseParameter(aParameterName)) != null)
            {
                // parameter found in base class - return it
                return par;
            }

            // if not, look if it is a special camera parameter
            if (parameterTabel.ContainsKey(aParameterName))
            {
                // special camera parameter found

                switch (aParameterName)
                {
                    // get commands
                    
                    case CANNON_SHOOTING_MODE:
                        par = getShootingMode();
                        return par;

                    case CANNON_IMAGE_SIZE:
                        par = getImageSize();
                        return par;
                    case CANNON_TIME_VALUE:
                        par = getTimeValue();
                        return par;
                    case CANNON_APERTURE_VALUE:
                        par = getApertureValue();
                        return par;
                    case CANNON_WHITE_BALANCE:
                        par = getWB();
                        return par;
                    case CANNON_ISO:
                        par = getISO();
                        return par;
                    case CANNON_ZOOM:
                        par = getZoomPostion();
                        return par;
                    // Reached only for a table key that is none of the seven names above.
                    default:
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MESSAGE, "Not a valid parameter for this device: " + aParameterName);
                        return null;
                }

            }
            else
            {
                // parameter does not exists
                return null;
            }
        }

        /// <summary>
        /// Base parameters are handled first. Otherwise the value is sent to the camera and the
        /// passed object replaces the entry in the table. Unknown names return false with a
        /// warning; every handled name returns true.
        /// </summary>
        public override bool SetParameter(DeviceParameter aParameter)
        {
            // call parent to look for base methods first
            if (base.SetBaseParameter(aParameter))
            {
                // parameter handled in base class
                // parameterTable handled in base class
                return true;
            }

            switch (aParameter.ParameterName)
            {
                // After a shooting mode change, the aperture and time parameters are re-read from
                // the camera, so their current value and list of choices follow the new mode.
                case CANNON_SHOOTING_MODE:
                    setShootingMode(aParameter);
                    base.ReplaceParamterInTable(aParameter);
                    updateApertureParameter();
                    updateTimeParameter();
                    
                    break;

                case CANNON_IMAGE_SIZE:
                    setImageSize(aParameter);
                    base.ReplaceParamterInTable(aParameter);
                    break;

                case CANNON_TIME_VALUE:
                    setTimeValue(aParameter);
                    base.ReplaceParamterInTable(aParameter);
                    break;

                case CANNON_APERTURE_VALUE:
                    setApertureValue(aParameter);
                    base.ReplaceParamterInTable(aParameter);
                    break;

                case CANNON_WHITE_BALANCE:
                    setWB(aParameter);
                    base.ReplaceParamterInTable(aParameter);
                    break;

                case CANNON_ISO:
                    setISO(aParameter);
                    base.ReplaceParamterInTable(aParameter);
                    break;

                // A zoom change also refreshes the aperture and time parameters from the camera.
                case CANNON_ZOOM:
                    setZoomPosition(aParameter);
                    updateApertureParameter();
                    updateTimeParameter();
                    base.ReplaceParamterInTable(aParameter);
                    break;
                // Names not handled here raise a warning and are not stored in the table.
                default:
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING, "Not a valid parameter for this device: " + aParameter.ParameterName);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each getter returns the object stored in the table after overwriting its value with the
        /// camera's current setting, so callers holding that object see the change too.
        /// </summary>
        private DeviceParameter getShootingMode()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_SHOOTING_MODE];
            p.ValueString = GetCurrentShootingMode();
            return p;
        }
        
        private DeviceParameter getImageSize()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_IMAGE_SIZE];
            p.ValueString = GetCurrentImageSize();
            return p;
        }
        private DeviceParameter getTimeValue()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_TIME_VALUE];
            p.ValueString = GetCurrentTimeValue();
            return p;
        }
        private DeviceParameter getApertureValue()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_APERTURE_VALUE];
            p.ValueString = GetCurrentApertureValue();
            return p;
        }
        private DeviceParameter getWB()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_WHITE_BALANCE];
            p.ValueString = GetCurrentWB();
            return p;
        }
        private DeviceParameter getISO()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_ISO];
            p.ValueString = GetCurrentISO();
            return p;
        }

        /// <summary>
        /// Zoom is numeric, so the raw UInt16 position goes into ValueInt instead of a name.
        /// </summary>
        private DeviceParameter getZoomPostion()
        {
            DeviceParameter p = (DeviceParameter)parameterTabel[CANNON_ZOOM];
            p.ValueInt = GetCurrentZoomPosition();
            return p;
        }

        /// <summary>
        /// Each setter sends the value only when checkParameterValue accepts it. A rejected value
        /// makes no SDK call, but SetParameter still stores the object and returns true.
        /// </summary>
        private void setShootingMode(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentShootingMode(aParameter.ValueString);
            }
        }
        private void setImageSize(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentImageSize(aParameter.ValueString);
            }
        }
        private void setTimeValue(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentTimeValue(aParameter.ValueString);
            }
        }
        private void setApertureValue(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentApertureValue(aParameter.ValueString);
            }
        }
        private void setWB(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentWB(aParameter.ValueString);
            }
        }
        private void setISO(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentISO(aParameter.ValueString);
            }
        }
        private void setZoomPosition(DeviceParameter aParameter)
        {
            if (aParameter.checkParameterValue())
            {
                SetCurrentZoomPosition(aParameter.ValueInt);
            }
        }




        /// <summary>
        /// Reports an SDK status as text on the console and as an ERROR message. It does not throw,
        /// so callers continue after it.
        /// </summary>
        public static  void HandleError(string _s, uint _err)
		{
            // The status is split with the two masks into a component part and an error part, and
            // each is named separately from prError.
            uint componentCode = _err & (uint)prError.prERR_COMPONENTNAME_MASK;
            uint errCode = _err & (uint)prError.prERR_ERRORCODE_MASK;

            // The full status is appended in hex so a code with no enum name can still be
            // identified.
            string errorstr = "Component: " + GetEnumName(typeof(prError), componentCode) + " error: " + GetEnumName(typeof(prError), errCode) + " [" + _err.ToString("X") + "]";
			Console.WriteLine("Error! " + _s + " " + errorstr);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, _s + " " + errorstr);
		}

		/// <summary>
		/// Enum.GetName returns null for a value with no named member, and such a value is shown as
		/// "unknown".
		/// </summary>
		private static string GetEnumName(Type enumType, uint errNum)
		{
			string name = Enum.GetName(enumType, errNum);
			if (name == null)
			{
				return "unknown";
			}
			return name;
		}
        /// <summary>
        /// Builds the parameters in a set order: zoom, shooting mode, image size, then time,
        /// aperture, white balance and ISO. Time and aperture are read after the shooting mode may
        /// have been switched to "M", so their value lists are the ones the camera offers in that
        /// mode.
        /// </summary>
        private void buildParameterList()
        {
            System.Threading.Thread.Sleep(100);
            DeviceParameter zoomPar = new DeviceParameter(CANNON_ZOOM);
            zoomPar.IsNumericParameter = true;
            zoomPar.Manual = true;
            zoomPar.Auto = false;
            // Fills the zoom range, current value and default from the property description; if
            // the description fails a check, the parameter keeps its defaults.
            GetSettingRangeUInt16(prptpDevicePropCode.prPTP_DEV_PROP_ZOOM_POS, zoomPar);
            // The current position is read again with its own call, overwriting whatever the range
            // read stored in ValueInt.
            zoomPar.ValueInt = GetCurrentZoomPosition();
            addParameter(zoomPar);

            DeviceParameter shootingModePar = new DeviceParameter(CANNON_SHOOTING_MODE);
            shootingModePar.IsNumericParameter = false;
            shootingModePar.Manual = true;
            shootingModePar.ValueString=GetCurrentShootingMode();
            // The list holds one display name per code the camera allows, or null if the
            // description failed a check.
            shootingModePar.ValueNameList = GetSettingModesByte(prptpDevicePropCode.prPTP_DEV_PROP_EXPOSURE_MODE, prCameraPropShootingModes.prCAMERA_SHOOTING_MODES);
            // A parameter counts as having an automatic setting only when its list includes the
            // name "auto"; a list that could not be read counts as none.
            if (shootingModePar.ValueNameList != null && shootingModePar.ValueNameList.Contains("auto"))
            { shootingModePar.Auto = true; }
            else
            { shootingModePar.Auto = false; }
            addParameter(shootingModePar);

            DeviceParameter imageSizePar = new DeviceParameter(CANNON_IMAGE_SIZE);
            imageSizePar.IsNumericParameter = false;
            imageSizePar.Manual = true;
            imageSizePar.ValueString = GetCurrentImageSize();
            imageSizePar.ValueNameList = GetSettingModesByte(prptpDevicePropCode.prPTP_DEV_PROP_IMAGE_SIZE, prCameraPropImageSize.prCAMERA_IMAGE_SIZE);
            if (imageSizePar.ValueNameList != null && imageSizePar.ValueNameList.Contains("auto"))
            { imageSizePar.Auto = true; }
            else
            { imageSizePar.Auto = false; }
            addParameter(imageSizePar);

            // If the camera offers "M", it is switched to that shooting mode before time and
            // aperture are read. The stored shooting mode parameter's ValueString is set to "M" as
            // well.
            if (shootingModePar.ValueNameList != null && shootingModePar.ValueNameList.Contains("M"))
            {
                shootingModePar.ValueString = "M";
                setShootingMode(shootingModePar);
            }


            // The created object is kept in a field as well as added to the table, so later
            // refreshes change the stored entry.
            timeValuePar = new DeviceParameter(CANNON_TIME_VALUE);
            timeValuePar.IsNumericParameter = false;
            timeValuePar.Manual = true;
            timeValuePar.ValueString = GetCurrentTimeValue();
            timeValuePar.ValueNameList = GetSettingModesUInt16(prptpDevicePropCode.prPTP_DEV_PROP_TV, prCameraPropTimeValue.prCAMERA_TIME_VALUE);
            if (timeValuePar.ValueNameList != null && timeValuePar.ValueNameList.Contains("auto"))
            { timeValuePar.Auto = true; }
            else
            { timeValuePar.Auto = false; }
            addParameter(timeValuePar);

            apertureValuePar = new DeviceParameter(CANNON_APERTURE_VALUE);
            apertureValuePar.IsNumericParameter = false;
            apertureValuePar.Manual = true;
            apertureValuePar.ValueString = GetCurrentApertureValue();
            apertureValuePar.ValueNameList = GetSettingModesUInt16(prptpDevicePropCode.prPTP_DEV_PROP_AV, prCameraPropApertureValue.prCAMERA_APERTURE_VALUE);
            if (apertureValuePar.ValueNameList != null && apertureValuePar.ValueNameList.Contains("auto"))
            { apertureValuePar.Auto = true; }
            else
            { apertureValuePar.Auto = false; }
            addParameter(apertureValuePar);

            DeviceParameter whiteBalancePar = new DeviceParameter(CANNON_WHITE_BALANCE);
            whiteBalancePar.IsNumericParameter = false;
            whiteBalancePar.Manual = true;
            whiteBalancePar.ValueString = GetCurrentWB();
            whiteBalancePar.ValueNameList = GetSettingModesByte(prptpDevicePropCode.prPTP_DEV_PROP_WB_SETTING, prCameraPropWhiteBalance.prCAMERA_WB);
            if (whiteBalancePar.ValueNameList != null && whiteBalancePar.ValueNameList.Contains("auto"))
            { whiteBalancePar.Auto = true; }
            else
            { whiteBalancePar.Auto = false; }
            addParameter(whiteBalancePar);

            DeviceParameter isoPar = new DeviceParameter(CANNON_ISO);
            isoPar.IsNumericParameter = false;
            isoPar.Manual = true;
            isoPar.ValueString = GetCurrentISO();
            isoPar.ValueNameList = GetSettingModesUInt16(prptpDevicePropCode.prPTP_DEV_PROP_ISO, prCameraPropISOSpeed.prCAMERA_ISO_SPEED);
            if (isoPar.ValueNameList != null && isoPar.ValueNameList.Contains("auto"))
            { isoPar.Auto = true; }
            else
            { isoPar.Auto = false; }
            addParameter(isoPar);
        
        }


        /// <summary>
        /// Re-reads the aperture's current value and choices into the object buildParameterList
        /// created; it needs Connect to have run first.
        /// </summary>
        private void updateApertureParameter()
        {

            apertureValuePar.ValueString = GetCurrentApertureValue();
            apertureValuePar.ValueNameList = GetSettingModesUInt16(prptpDevicePropCode.prPTP_DEV_PROP_AV, prCameraPropApertureValue.prCAMERA_APERTURE_VALUE);
            if (apertureValuePar.ValueNameList != null && apertureValuePar.ValueNameList.Contains("auto"))
            { apertureValuePar.Auto = true; }
            else
            { apertureValuePar.Auto = false; }
        }

        /// <summary>
        /// Same as updateApertureParameter, for the time value.
        /// </summary>
        private void updateTimeParameter()
        {
            timeValuePar.ValueString = GetCurrentTimeValue();
            timeValuePar.ValueNameList = GetSettingModesUInt16(prptpDevicePropCode.prPTP_DEV_PROP_TV, prCameraPropTimeValue.prCAMERA_TIME_VALUE);
            if (timeValuePar.ValueNameList != null && timeValuePar.ValueNameList.Contains("auto"))
            { timeValuePar.Auto = true; }
            else
            { timeValuePar.Auto = false; }
        }


        /// <summary>
        /// Reads a one-byte camera property. It returns 0 when the SDK reports a size other than 1,
        /// and a read error is only reported, so the size check alone decides what is returned.
        /// </summary>
        private byte GetCanonParByte(prptpDevicePropCode aPar)
        {

            uint dataSize = 100;
            byte[] aData = new byte[dataSize];
            // dataSize goes in as the 100-byte capacity and comes back as the property's actual
            // size.
            err = PSRecAPI.PR_GetDevicePropValue(camHandle, aPar, ref dataSize, aData);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_GetDevicePropValue par: " + Enum.GetName(typeof(prptpDevicePropCode), aPar) + " ", err);
            }

            if (dataSize != 1)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Parameter: " + aPar + " not of type Byte.");
                return 0;
            }
            byte[] tmpData = new byte[dataSize];

            Array.Copy(aData, tmpData, dataSize);

            byte result = tmpData[0];

            return result;
        }

        /// <summary>
        /// Reads a two-byte camera property and returns 0 when the reported size is not 2.
        /// </summary>
        private UInt16 GetCanonParUInt16(prptpDevicePropCode aPar)
        {

            uint dataSize = 100;
            byte[] aData = new byte[dataSize];
            err = PSRecAPI.PR_GetDevicePropValue(camHandle, aPar, ref dataSize, aData);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_GetDevicePropValue par: " + Enum.GetName(typeof(prptpDevicePropCode), aPar) + " ", err);
            }

            if (dataSize != 2)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Parameter: " + aPar + " not of type UInt16.");
                return 0;
            }
            byte[] tmpData = new byte[dataSize];

            Array.Copy(aData, tmpData, dataSize);

            // BitConverter uses the machine's byte order. For example, bytes 0x10 0x00 become 16
            // on a little-endian machine.
            UInt16 result = BitConverter.ToUInt16(tmpData, 0);

            return result;
        }

        /// <summary>
        /// Writes a one-byte camera property; a failure is reported with the property name and
        /// value in hex.
        /// </summary>
        private void SetCanonPar(prptpDevicePropCode aPar, byte aParValue)
        {
            uint dataSize = 1;
            byte[] aData = new byte[dataSize];
            aData[0] = aParValue;

            err = PSRecAPI.PR_SetDevicePropValue(camHandle, aPar, dataSize, aData);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_SetDevicePropValue par: " + Enum.GetName(typeof(prptpDevicePropCode), aPar) + " val: " + aParValue.ToString("X"), err);
            }
        }

        /// <summary>
        /// Writes a two-byte property. BitConverter.GetBytes returns a new two-byte array, which
        /// replaces the one allocated just before it.
        /// </summary>
        private void SetCanonPar(prptpDevicePropCode aPar, UInt16 aParValue)
        {
            uint dataSize = 2;
            byte[] aData = new byte[dataSize];
            aData = BitConverter.GetBytes(aParValue);

            err = PSRecAPI.PR_SetDevicePropValue(camHandle, aPar, dataSize, aData);
            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("PR_SetDevicePropValue par: " + Enum.GetName(typeof(prptpDevicePropCode), aPar) + " val: " + aParValue.ToString("X"), err);
            }
        }


        /// <summary>
        /// Maps the byte read from the camera to its display name through the shooting mode table.
        /// </summary>
        private string GetCurrentShootingMode()
        {
            byte val = GetCanonParByte(prptpDevicePropCode.prPTP_DEV_PROP_EXPOSURE_MODE);
            string t = (string)prCameraPropShootingModes.prCAMERA_SHOOTING_MODES[val];
            
            return t;
        }

        private void SetCurrentShootingMode(string newValue)
        {
            // BackwardHashtable maps a display name back to its code. The unboxing cast to byte
            // succeeds only if the table holds that code as a boxed byte.
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_EXPOSURE_MODE, (byte)prCameraPropShootingModes.prCAMERA_SHOOTING_MODES.BackwardHashtable[newValue]);
        }

        /// <summary>
        /// The UInt16 position widens to int; a failed read yields 0.
        /// </summary>
        private int GetCurrentZoomPosition()
        {
            UInt16 val = GetCanonParUInt16(prptpDevicePropCode.prPTP_DEV_PROP_ZOOM_POS);
            return val;
            
        }

        private void SetCurrentZoomPosition(int newValue)
        {
            // The int is cast unchecked to UInt16, so out-of-range values wrap. For example, 65537
            // is sent as 1.
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_ZOOM_POS, (UInt16)newValue);
        }



        private string GetCurrentImageSize()
        {
            byte val = GetCanonParByte(prptpDevicePropCode.prPTP_DEV_PROP_IMAGE_SIZE);
            string t = (string)prCameraPropImageSize.prCAMERA_IMAGE_SIZE[val];
            return t;
            
        }

        private void SetCurrentImageSize(string newValue)
        {
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_IMAGE_SIZE, (byte)prCameraPropImageSize.prCAMERA_IMAGE_SIZE.BackwardHashtable[newValue]);
            
        }



        private string GetCurrentTimeValue()
        {
            UInt16 val = GetCanonParUInt16(prptpDevicePropCode.prPTP_DEV_PROP_TV);
            string t = (string)prCameraPropTimeValue.prCAMERA_TIME_VALUE[val];
            return t;
            
        }

        private void SetCurrentTimeValue(string newValue)
        {
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_TV, (UInt16)prCameraPropTimeValue.prCAMERA_TIME_VALUE.BackwardHashtable[newValue]);
            
        }




        private string GetCurrentApertureValue()
        {
            UInt16 val = GetCanonParUInt16(prptpDevicePropCode.prPTP_DEV_PROP_AV);
            string t = (string)prCameraPropApertureValue.prCAMERA_APERTURE_VALUE[val];
            return t;
            
        }

        private void SetCurrentApertureValue(string newValue)
        {
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_AV, (UInt16)prCameraPropApertureValue.prCAMERA_APERTURE_VALUE.BackwardHashtable[newValue]);
           
        }



        /// <summary>
        /// White balance is stored as one byte on the camera; the value is widened to UInt16 before
        /// the table lookup.
        /// </summary>
        private string GetCurrentWB()
        {
            UInt16 val = GetCanonParByte(prptpDevicePropCode.prPTP_DEV_PROP_WB_SETTING);
            string t = (string)prCameraPropWhiteBalance.prCAMERA_WB[val];
            return t;
        }

        private void SetCurrentWB(string newValue)
        {
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_WB_SETTING, (byte)prCameraPropWhiteBalance.prCAMERA_WB.BackwardHashtable[newValue]);
        }

        private string GetCurrentISO()
        {
            UInt16 val = GetCanonParUInt16(prptpDevicePropCode.prPTP_DEV_PROP_ISO);
            string t = (string)prCameraPropISOSpeed.prCAMERA_ISO_SPEED[val];
            return t;
        }

        private void SetCurrentISO(string newValue)
        {
            SetCanonPar(prptpDevicePropCode.prPTP_DEV_PROP_ISO, (UInt16)prCameraPropISOSpeed.prCAMERA_ISO_SPEED.BackwardHashtable[newValue]);
        }


        
        // get Byte setting 
        private ArrayList GetSettingModesByte(prptpDevicePropCode propName, BidirHashtable aLookUpTable)
        {

            // Parses a property description whose values are single bytes. The layout read: code
            // at 0 (2 bytes), data type at 2, get/set flag at 4, default at 5, current at 6, form
            // flag at 7, count at 8 (2 bytes), then one byte per value from offset 10. Any failed
            // check returns null, which callers treat as no list.
            ArrayList list = new ArrayList();
            // get the datasize
            uint prDataSize = 20 * 1024;
            Byte[] data = new Byte[prDataSize];


            // prDataSize goes in as the 20 KiB capacity and comes back from the SDK; only that
            // many bytes are copied out.
            err = PSRecAPI.PR_GetDevicePropDesc(camHandle, propName, ref prDataSize, data);
            // prDataSize contains remaining bytes in the data array

            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("prptpDevicePropCode", err);
            }

            // use temp data containder to make sure pin memory is not changed
            byte[] tmpData = new byte[prDataSize];
            Array.Copy(data, tmpData, prDataSize);

            // decode data array
            UInt16 index = BitConverter.ToUInt16(tmpData, 0); // Camera Property Code
            // A description for a different property than the one requested is rejected.
            if (index != (UInt16)propName)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong value.");
                return null;
            }
            UInt16 dataType = BitConverter.ToUInt16(tmpData, 2); // data type
            // Only single-byte values fit this layout; UInt16 properties must use
            // GetSettingModesUInt16 instead.
            if (dataType != (UInt16)prptpDataTypeCode.PTP_DT_UINT8)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong data type.");
                return null;
            }

            // This byte version accepts only a get/set flag of 1.
            byte getSet = tmpData[4]; // offset 4; get/set flag
            if (getSet != 1)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong GetSet value.");
                return null;
            }

            byte defaultValue = tmpData[5]; // offset 5; default value
            byte currentValue = tmpData[6]; // offset 6; current value
            byte formFlag = tmpData[7]; // offset 7; form flag
            // Only a form flag of 2 is decoded here; any other form is rejected.
            if (formFlag != 2)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong form flag value.");
                return null;
            }


            UInt16 elements = BitConverter.ToUInt16(tmpData, 8);
            for (int i = 0; i < elements; i++)
            {
                // Value i sits at offset 10 + i. For example, with a count of 3 the codes are the
                // bytes at 10, 11 and 12, and each is replaced by its name from the lookup table.
                byte tmp = tmpData[(i + 10)];
                list.Add(aLookUpTable[tmp]);
            }

            return list;
        }

        // get UInt16 setting 
         private ArrayList GetSettingModesUInt16(prptpDevicePropCode propName, BidirHashtable aLookUpTable)
        {

            // Same parsing as GetSettingModesByte for two-byte values. Default and current are 2
            // bytes each at 5 and 7, the form flag is at 9, the count is at 10, and values start
            // at 12.
            ArrayList list = new ArrayList();
            // get the datasize
            uint prDataSize = 20 * 1024;
            Byte[] data = new Byte[prDataSize];


            err = PSRecAPI.PR_GetDevicePropDesc(camHandle, propName, ref prDataSize, data);
            // prDataSize contains remaining bytes in the data array

            if (err != (uint)prError.prERR_NONE)
            {
                HandleError("prptpDevicePropCode", err);
            }

            // use temp data containder to make sure pin memory is not changed
            byte[] tmpData = new byte[prDataSize];
            Array.Copy(data, tmpData, prDataSize);

            // decode data array
            UInt16 index = BitConverter.ToUInt16(tmpData, 0); // Camera Property Code
            if (index != (UInt16)propName)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong value.");
                return null;
            }
            UInt16 dataType = BitConverter.ToUInt16(tmpData, 2); // data type
            if (dataType != (UInt16)prptpDataTypeCode.PTP_DT_UINT16)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong data type.");
                return null;
            }

            byte getSet = tmpData[4]; // offset 4; get/set flag
            if (getSet != 1 & getSet !=0) // known: av,tv, sometimes getter only...?
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong GetSet value.");
                return null;
            }

            // Default and current are read for the layout's sake but are not used in the list.
            UInt16 defaultValue = BitConverter.ToUInt16(tmpData, 5); // offset 5; default value
            UInt16 currentValue = BitConverter.ToUInt16(tmpData, 7); // offset 7; current value
            byte formFlag = tmpData[9]; // offset 9; form flag
            if (formFlag != 2)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong form flag value.");
                return null;
            }


            UInt16 elements = BitConverter.ToUInt16(tmpData, 10);
            for (int i = 0; i < elements; i++)
            {
                // Value i starts at 12 + 2i. For example, with a count of 3 the codes are read
                // from offsets 12, 14 and 16.
                UInt16 tmp = BitConverter.ToUInt16(tmpData, (i * 2) + 12);
                list.Add(aLookUpTable[tmp]);
            }

            return list;
        }

         // only tested for uint16
         private void GetSettingRangeUInt16(prptpDevicePropCode propName, DeviceParameter aParameter)
         {
             // get the datasize
             uint prDataSize = 20 * 1024;
             // Reads a range description, with the same header as GetSettingModesUInt16, and
             // copies min, max, current and default into aParameter; on any failed check the
             // parameter is left unchanged.
             Byte[] data = new Byte[prDataSize];


             err = PSRecAPI.PR_GetDevicePropDesc(camHandle, propName, ref prDataSize, data);
             // prDataSize contains remaining bytes in the data array

             if (err != (uint)prError.prERR_NONE)
             {
                 HandleError("prptpDevicePropCode", err);
             }

             // use temp data containder to make sure pin memory is not changed
             byte[] tmpData = new byte[prDataSize];
             Array.Copy(data, tmpData, prDataSize);

             // decode data array
             UInt16 index = BitConverter.ToUInt16(tmpData, 0); // Camera Property Code
             if (index != (UInt16)propName)
             {
                 MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong value.");
                 return;
             }
             UInt16 dataType = BitConverter.ToUInt16(tmpData, 2); // data type
             if (dataType != (UInt16)prptpDataTypeCode.PTP_DT_UINT16)
             {
                 MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong data type.");
                 return;
             }

             byte getSet = tmpData[4]; // offset 4; get/set flag
             if (getSet != 1 & getSet != 0) // known: av,tv, sometimes getter only...?
             {
                 MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong GetSet value.");
                 return;
             }

             UInt16 defaultValue = BitConverter.ToUInt16(tmpData, 5); // offset 5; default value
             UInt16 currentValue = BitConverter.ToUInt16(tmpData, 7); // offset 7; current value
             byte formFlag = tmpData[9]; // offset 9; form flag
             // Unlike the list readers, this accepts only the range form named by
             // prRANGE_FORM_Range.
             if (formFlag != (byte)prRangeForm.prRANGE_FORM_Range)
             {
                 MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Camera device property code reads wrong form flag value.");
                 return;
             }


             // After the form flag come min at 10, max at 12 and step at 14, two bytes each.
             UInt16 minValue = BitConverter.ToUInt16(tmpData, 10);
             UInt16 maxValue = BitConverter.ToUInt16(tmpData, 12);
             UInt16 stepValue = BitConverter.ToUInt16(tmpData, 14);

             // The step is not copied into the parameter; only min, max, current and default are.
             aParameter.Min = minValue;
             aParameter.Max = maxValue;
             aParameter.ValueInt = currentValue;
             // The default is stored through NumericDefaultValue, which must already exist on a
             // new DeviceParameter.
             aParameter.NumericDefaultValue.Value = (int)defaultValue;
         }

    }
}
