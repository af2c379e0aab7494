/*
 * Wraps a uEye camera object as a CameraDevice. A manager sets CamInfo, and Connect opens the
 * camera with it and then registers exposure and master gain parameters read from it. Each grab
 * takes a frame from the camera, copies and mirrors it, optionally saves it as JPEG, and hands it
 * to listeners through a camera event. GetParameter and SetParameter first try the base class,
 * then convert between the camera's double exposure values, scaled by 1000 into integer "us"
 * values, and master gain as an integer from 0 to 100. Streaming is not supported.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen;
using uEye.Types;
using uEye;
using uEyeCamera;
using DeviceParameter = ElbeRen.DeviceParameter;


namespace DeviceLib.uEye
{
    public class UEyeCameraDevice : CameraDevice
    {
        #region definitions

        public const string UEYE_PAR_EXPOSURE           = "Exposure";
        public const string UEYE_PAR_MASTER_GAIN        = "MasterGain";

        /// <summary>
        /// Scales the camera's exposure values to the integer "us" parameter and back, e.g. 12.5
        /// becomes 12500 and 12500 becomes 12.5; reading truncates, so 0.0334 becomes 33.
        /// </summary>
        private const double exposureFactor = 1000.0;

        #endregion

        #region members

        /// <summary>
        /// Assigned by UEyeCameraDeviceManager and passed to cam.Connect, so it has to be set
        /// before Connect is called.
        /// </summary>
        public CameraInformation CamInfo;

        /// <summary>
        /// Created with the device and never reassigned in this class, so Cam and every wrapper
        /// below work on this one instance.
        /// </summary>
        private uEyeCamera.uEyeCamera cam = new uEyeCamera.uEyeCamera();

        /// <summary>
        /// When true, every grab method also writes its copy to a file named by
        /// getTimeStampFileName plus ".jpg".
        /// </summary>
        private bool saveImageToFile;

        #endregion

        #region constructors and destructors

        public UEyeCameraDevice(string deviceName) : base(deviceName)
        {
            settingsGroupDevice = Settings.GROUP_DEVICE_UEYE;
        }

        #endregion

        #region properties

        public uEyeCamera.uEyeCamera Cam
        {
            get
            {
                return cam;
            }
        } 

        #endregion

        public override void GrabImage()
        {
            // Goes through the string overload, which retries until a frame arrives, with "non" as
            // the event message.
            GrabImage("non");
        }

        public override void GrabImage(int numberOfImages)
        {
            // Each pass is one full blocking grab with its own event; zero or a negative count
            // grabs nothing.
            for (int i = 0; i < numberOfImages; i++)
            {
                GrabImage();
            }
        }

        #region methods
        public Bitmap GetImage()
        {
            Bitmap finalBitmap = null;

            try
            {
                // The camera's bitmap is disposed when this block ends, so only the clone below
                // may leave it.
                using (var tempbmp = cam.GrabImage())
                {
                    if (tempbmp == null)
                    {
                        return null;
                    }
                    finalBitmap = (Bitmap)tempbmp.Clone();
                    // Rotate180FlipX gives the same result as RotateNoneFlipY, so the image is
                    // mirrored top to bottom.
                    finalBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                    if (saveImageToFile)
                    {
                        string file = getTimeStampFileName() + ".jpg";
                        finalBitmap.Save(file, ImageFormat.Jpeg);
                    }
                }

                //------------------------------------------------------------
                // Fire event.
                //------------------------------------------------------------
                CameraDeviceEventArgs eventArgs = new CameraDeviceEventArgs();
                eventArgs.EventType = CameraDeviceEventArgs.CameraEventTypes.Image;
                eventArgs.EventName = CameraDeviceEventArgs.CameraEventNames.GrabImage;
                // Listeners get the same Bitmap object that is returned to the caller, so neither
                // side can dispose it without affecting the other.
                eventArgs.EventData = finalBitmap;
                FireCameraEvent(eventArgs);
                
                return finalBitmap;
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by a listener, is logged here and the method
                // returns null, even if a copy was already made.
                MessageHandler.Instance.ExceptionOccured("UEyeCameraDevice.GetImage()", ex);
                if (finalBitmap != null)
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.EXCEPTION,
                        "tempCopy: " + finalBitmap.ToString());
                }

            }
            return null;
        }

        /// <summary>
        /// Same steps as GetImage, but it reports success as a bool and passes aMessage along in
        /// the event; a null frame returns false at once, with no retry and no event.
        /// </summary>
        public bool GrabImageConfirm(string aMessage)
        {
            Bitmap finalBitmap = null;

            try
            {
                // ------------------------------------------------------------
                // Grab the image here.
                // ------------------------------------------------------------

                using (var tempbmp = cam.GrabImage())
                {
                    if (tempbmp == null)
                    {
                        return false;
                    }
                    finalBitmap = (Bitmap)tempbmp.Clone();
                    finalBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                    if (saveImageToFile)
                    {
                        string file = getTimeStampFileName() + ".jpg";
                        finalBitmap.Save(file, ImageFormat.Jpeg);
                    }
                }

                //------------------------------------------------------------
                // Fire event.
                //------------------------------------------------------------
                CameraDeviceEventArgs eventArgs = new CameraDeviceEventArgs();
                eventArgs.EventType = CameraDeviceEventArgs.CameraEventTypes.Image;
                eventArgs.EventName = CameraDeviceEventArgs.CameraEventNames.GrabImage;
                eventArgs.EventData = finalBitmap;
                eventArgs.EventMessage = aMessage;
                FireCameraEvent(eventArgs);

                return true;
            }

            catch (Exception ex)
            {
                MessageHandler.Instance.ExceptionOccured("UEyeCameraDevice.GrabImage(string aMessage)", ex);
                if (!String.IsNullOrEmpty(aMessage))
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.EXCEPTION,
                        "aMessage: " + aMessage);
                }

                if (finalBitmap != null)
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.EXCEPTION,
                        "tempCopy: " + finalBitmap.ToString());
                }

            }
            return false;
        }

        /// <summary>
        /// Unlike GrabImageConfirm, a null frame is not treated as a failure here.
        /// </summary>
        public override void GrabImage(string aMessage)
        {
            Bitmap finalBitmap = null;

            try
            {
                // ------------------------------------------------------------
                // Grab the image here.
                // ------------------------------------------------------------
                do
                {
                    // Repeats the whole grab until the camera returns a bitmap; the loop has no
                    // attempt limit, so it leaves only on a frame or an exception.
                    using (var tempbmp = cam.GrabImage())
                    {
                        if (tempbmp != null)
                        {
                            finalBitmap = (Bitmap) tempbmp.Clone();
                            finalBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                            if (saveImageToFile)
                            {
                                string file = getTimeStampFileName() + ".jpg";
                                finalBitmap.Save(file, ImageFormat.Jpeg);
                            }
                        }
                    }
                } while (finalBitmap == null);
                //------------------------------------------------------------
                // Fire event.
                //------------------------------------------------------------
                CameraDeviceEventArgs eventArgs = new CameraDeviceEventArgs();
                eventArgs.EventType = CameraDeviceEventArgs.CameraEventTypes.Image;
                eventArgs.EventName = CameraDeviceEventArgs.CameraEventNames.GrabImage;
                eventArgs.EventData = finalBitmap;
                eventArgs.EventMessage = aMessage;
                FireCameraEvent(eventArgs);
            }
            
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller cannot tell a failed grab
                // from a successful one.
                MessageHandler.Instance.ExceptionOccured("UEyeCameraDevice.GrabImage(string aMessage)", ex);
                if (!String.IsNullOrEmpty(aMessage))
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.EXCEPTION,
                        "aMessage: " + aMessage);
                }

                if (finalBitmap != null)
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.EXCEPTION,
                        "tempCopy: " + finalBitmap.ToString());
                }

            }
        }

        #endregion
        #region abstract base methodes CameraDevice

        public override void Connect()
        {
            // BuildCameraParameters reads its values from the camera, so it must run after
            // Connect.
            cam.Connect(CamInfo);
            BuildCameraParameters();
            // Copies the camera's own connection state rather than assuming that Connect
            // succeeded.
            isConnected = cam.IsConnected;
        }

        public override void Disconnect()
        {
            // The flag is cleared before the camera call, so the device reports itself
            // disconnected even if cam.Disconnect throws.
            isConnected = false;

            if (cam != null)
                cam.Disconnect();
        }

        public override DeviceParameter GetParameter(string aParameterName)
        {
            DeviceParameter par = null;

            // Parameters known to the base class take priority over the camera-specific ones
            // below.
            if ((par = GetBaseParameter(aParameterName)) != null)
                return par;

            // Only names present in parameterTabel are answered; an unknown name, or a failed
            // camera read, returns null.
            if (parameterTabel.ContainsKey(aParameterName))
            {
                switch (aParameterName)
                {
                    case UEYE_PAR_EXPOSURE:
                        DeviceParameterDoubleRange parDouble = GetExposureParameter();
                        if (parDouble != null)
                        {
                            // A fresh parameter with live camera values is built on each call,
                            // always marked manual and not auto.
                            par = new DeviceParameter(UEYE_PAR_EXPOSURE);
                            par.IsNumericParameter = true;
                            par.Manual = true;
                            par.Auto = false;
                            par.StatusAutoManual = false;
                            par.Min = (int)(parDouble.Min * exposureFactor);
                            par.Max = (int)(parDouble.Max * exposureFactor);
                            par.ValueInt = (int)(parDouble.Value * exposureFactor);
                            par.Units = "us";
                        }
                        break;
                    case UEYE_PAR_MASTER_GAIN:
                        DeviceParameterDoubleRange p = GetMasterGainParameter();
                        if (p != null)
                        {
                            par = new DeviceParameter(UEYE_PAR_MASTER_GAIN);
                            par.IsNumericParameter = true;
                            par.Manual = true;
                            par.Auto = false;
                            par.StatusAutoManual = false;
                            // The gain range is fixed at 0 to 100, whatever the camera reports;
                            // the camera's value is truncated to an int.
                            par.Min = 0;
                            par.Max = 100;
                            par.ValueInt = (int)p.Value;
                            par.Units = "%";
                        }
                        break;

                }
            }
            return par;
        }

        public override bool SetParameter(DeviceParameter aParameter)
        {
            // A parameter handled by the base class is not also sent to the camera.
            if (SetBaseParameter(aParameter))
            {
                return true;
            }

            switch (aParameter.ParameterName)
            {
                case UEYE_PAR_EXPOSURE:
                    {
                        // Divides by 1000.0, so 12500 "us" becomes 12.5 for SetExposureTimeMs.
                        double value = aParameter.ValueInt / exposureFactor;
                        SetExposureParameter(value);
                        break;
                    }
                case UEYE_PAR_MASTER_GAIN:
                    {
                        int value = aParameter.ValueInt;
                        SetMasterGainParameter(value);
                        break;
                    }

            }

            // Returns true for any name, including unhandled ones, and ignores the bool that the
            // setters return.
            return true;
        }

        public override void startStreaming()
        {
            throw new NotSupportedException("Streaming is not supported by this device.");
        }

        public override void stopStreaming()
        {
            throw new NotSupportedException("Streaming is not supported by this device.");
        }
        
        /// <summary>
        /// Runs once per Connect and registers each parameter through addParameter; a null read
        /// only raises a warning, so the parameter is simply left out.
        /// </summary>
        private void BuildCameraParameters()
        {
            DeviceParameterDoubleRange parExposure = GetExposureParameter();
            if (parExposure != null)
            {
                DeviceParameter par = new DeviceParameter(UEYE_PAR_EXPOSURE);
                par.IsNumericParameter = true;
                // Same scaling as GetParameter, but the Manual and Auto flags are not set here.
                par.Min = (int)(parExposure.Min * exposureFactor);
                par.Max = (int)(parExposure.Max * exposureFactor);
                par.ValueInt = (int)(parExposure.Value * exposureFactor);
                par.Units = "us";
                addParameter(par);
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.WARNING,
                    "UEyeCameraDevice.BuildCameraParameters: can not create exposure parameter.");
            }

            DeviceParameterDoubleRange parMasterGain = GetMasterGainParameter();
            if (parMasterGain != null)
            {
                DeviceParameter par = new DeviceParameter(UEYE_PAR_MASTER_GAIN);
                par.IsNumericParameter = true;
                par.Min = 0;
                par.Max = 100;
                par.ValueInt = (int)parMasterGain.Value;
                par.Units = "%";
                addParameter(par);
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.WARNING,
                    "UEyeCameraDevice.BuildCameraParameters: can not create master gain parameter.");
            }



        }

        #endregion

        #region uEye parameters methodes

        public uEyeCamera.DeviceParameterDoubleRange GetExposureParameter()
        {
            // Returns null when there is no camera, which GetParameter and BuildCameraParameters
            // treat as unavailable.
            if (cam != null)
            {
                return cam.GetExposureParameter();
            }

            return null;
        }

        public bool SetExposureParameter(double aValue)
        {
            if (cam != null)
            {
                // The value is handed on unchanged; SetParameter has already divided it by
                // exposureFactor.
                return cam.SetExposureTimeMs(aValue);
            }

            return false;
        }

        public uEyeCamera.DeviceParameterDoubleRange GetMasterGainParameter()
        {
            if (cam != null)
            {
                return cam.GetMasterGainParameter();
            }

            return null;
        }

        public bool SetMasterGainParameter(int aValue)
        {
            if (cam != null)
            {
                // The integer gain is handed to the camera as is; nothing here clamps it to the 0
                // to 100 range that the parameter advertises.
                return cam.SetMasterGain(aValue);
            }

            return false;
        }


        public bool LoadSettings(string aSettingsFileName)
        {
            // Reports the missing camera as an error message and returns false instead of
            // throwing.
            if (cam == null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR,
                    "UEyeCameraDevice.LoadSettings(" + aSettingsFileName + "): cam == null.");
                return false;
            }
            // Returns whatever the camera reports for loading the file.
            return cam.LoadSettings(aSettingsFileName);

        }

        #endregion
    }
}
