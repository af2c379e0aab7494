/*
 * Drives one FireWire camera through the native FireWireAPI wrapper and exposes it as an
 * ElbeRen.CameraDevice. Connect selects the node held in CameraNummer, initializes it, collects
 * the image types the camera accepts, starts capture with the first of them, and then builds the
 * parameter table that GetParameter and SetParameter work on. Getters re-read the device into the
 * stored DeviceParameter objects. Setters compare each request with those stored objects before
 * calling the device. GrabImage acquires an RGB frame and writes it out as a binary PPM file.
 * Native failures are printed to the console as text looked up by errorHandler.
 */
using System;
// for stringBuilder
// for hashTable, arraylist
using System.Collections;
using System.IO;
using ElbeRen;
using static FireWireDeviceLib.FireWireConstants;
using System.Threading;
namespace FireWireDeviceLib
{
    public class FireWireCameraDevice : ElbeRen.CameraDevice
    {
        /// <summary>
        /// Node index passed to w_SelectCamera in Connect. The manager sets it to the camera's
        /// position in its enumeration loop.
        /// </summary>
        public int CameraNummer;
        public delegate void CameraDeviceEventHandler(object sender, CameraDeviceEventArgs e);
        public event CameraDeviceEventHandler CameraEvent;
        // public variables ------------------------------------------------------
        // name of the parameter, could be used in settings table also
        public const String FIREWIRE_PAR_IMAGE_TYPE = "Image Type";
        /// <summary>
        /// Together with FIREWIRE_PAR_IMAGE_TYPE, these names are the keys in parameterTabel and
        /// the case labels in GetParameter and SetParameter, so all of them must stay in step.
        /// </summary>
        public const String FIREWIRE_PAR_BRIGHTNESS = "Brightness";
        public const String FIREWIRE_PAR_WB_BLUE_GAIN = "WB blue gain";
        public const String FIREWIRE_PAR_WB_VIOLET_GAIN = "WB violet gain";
        // private variables --------------------------------------------------
        private ImageFormat.ImageType CurrentImageType;
        // result code of the last prepareForImageCapture call, 0 on success
        private int captureSetupResult;
        // ArrayList which holds all possible image types for this camera
        private ArrayList ImageTypeTable = new ArrayList();
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="aDeviceName"></param>
        public FireWireCameraDevice(String aDeviceName)
            : base(aDeviceName)
        {
            // mark as firewire camera in the global settings
            settingsGroupDevice = ElbeRen.Settings.GROUP_DEVICE_FIREWIRE;
        }

        /// <summary>
        /// connect...
        /// </summary>
        public override void Connect()
        {
            // Each stage runs only if the previous one returned 0. The first nonzero code falls
            // through to the error report below.
            int result = 0;
            result = FireWireAPI.w_SelectCamera(CameraNummer);
            if (result == 0)
            {
                result = FireWireAPI.w_InitCamera();
                if (result == 0)
                {
                    // Order matters here: prepareForImageCapture takes ImageTypeTable[0], and
                    // buildParameterList needs both that table and the CurrentImageType chosen by
                    // prepareForImageCapture.
                    findValidImageTypes();
                    prepareForImageCapture();
                    // prepareForImageCapture returns nothing, so its outcome is read back from the
                    // captureSetupResult field.
                    result = captureSetupResult;
                    if (result == 0)
                    {
                        buildParameterList();


                        // Runs only after the parameter table exists and capture has started.
                        setParametersFromXMLfile();
                        IsConnected = true;
                        return;
                    }
                }
            }
            // Reached for a failed select, init or capture setup.
            Console.WriteLine("Error connect: " + errorHandler((uint)result));
            // Every failed stage leaves IsConnected false. The code was cast to uint for the
            // lookup above, so -1 is looked up as 4294967295.
            IsConnected = false;
        }
        /// <summary>
        /// find out, all the possible imagetypes of the camera. images typs defined in ImageFormat
        /// only the ones that are puted in FORMAT_LIST
        /// </summary>
        private void findValidImageTypes()
        {
            // Probes every key of FORMAT_LIST against the camera and keeps the matches in
            // FORMAT_LIST's enumeration order. The first match becomes the starting mode. The
            // table is never cleared here, so a second Connect appends the same types again.
            foreach (FireWireConstants.ImageFormat.ImageType aImageType in FireWireConstants.ImageFormat.FORMAT_LIST.Keys)
            {
                if (FireWireAPI.w_GetAvailableModes(aImageType.IFormat, aImageType.IMode))
                {
                    // add only valid modes/formats to the imagetype table
                    ImageTypeTable.Add(aImageType);
                }
            }
        }

        /// <summary>
        /// set up imagecapture...
        /// </summary>
        private void prepareForImageCapture()
        {
  
            // Needs at least one valid image type: with an empty ImageTypeTable, indexing 0 throws
            // ArgumentOutOfRangeException.
            CurrentImageType = ((ImageFormat.ImageType)ImageTypeTable[0]);
            // Reset first, so that a failure code left by an earlier Connect does not survive a
            // successful setup.
            captureSetupResult = 0;

            // The steps run as format, mode, frame rate, then capture start. Each call runs only
            // after the previous one returned 0, and the first nonzero code is stored at the end.
            int result = FireWireAPI.w_SetVideoFormat((ulong)CurrentImageType.IFormat);
            if (result != 0)
            {
                Console.Write("Error w_SetVideoFormat :");
            }
            else
            {

                result = FireWireAPI.w_SetVideoMode((ulong)CurrentImageType.IMode);

                if (result != 0)
                {
                    Console.Write("Error w_SetVideoMode :");
                }
                else
                {
                    result = FireWireAPI.w_SetVideoFrameRate(3ul);
                    if (result != 0)
                    {
                        Console.Write("Error w_SetVideoFrameRate :");
                    }else{
                        result = FireWireAPI.w_StartImageCapture(); 
                        if (result != 0)
                        {
                            Console.Write("w_StartImageCapture() :");
                        }else{
                            // On success captureSetupResult keeps the 0 set above.
                            return;
                        }
                    }

                }

            }
            Console.WriteLine("Error prepareForImageCapture: " + errorHandler((uint)result));
            captureSetupResult = result;
        }
        /// <summary>
        /// Maps a code to its table text. A missing key gives e.g. "(7) UNKNOWN CODE" instead of
        /// indexing a key that is not there.
        /// </summary>
        private static String stringValueLookUp(BidirHashtable table, Object key)
        {
            String result;
            if (table.Contains(key))
                result = (String)table[key];
            else
                result = "(" + key.ToString() + ") UNKNOWN CODE";
            return result;

        }
        /// <summary>
        /// applies GrabImage() numberOfImages times
        /// </summary>
        /// <param name="numberOfImages"></param>
        public override void GrabImage(int numberOfImages)
        {
            ElbeRen.Image __buffer = new ElbeRen.Image(this.DeviceName,"");
            // Calls the single-frame GrabImage numberOfImages times and sleeps sleepTime
            // milliseconds after each frame, including the last. Zero or a negative count grabs
            // nothing.
            for (int __frameCounter = 0; __frameCounter < numberOfImages; __frameCounter++)
            {
                GrabImage();
                Thread.Sleep(sleepTime);
            }
          
        }

        /// <summary>
        /// Open for overload...
        /// </summary>
        /// <param name="aMessage"></param>
        public override void GrabImage(String aMessage)
        {
            // Throws on every call, so callers must use the other overloads.
            throw new NotImplementedException();
        }

        public override void GrabImage()
        {   
            // Sized for 3 bytes per pixel at the current mode, e.g. 640 x 480 gives 921600 bytes.
            // w_getRGB fills this caller-owned array, so the array must be allocated after the
            // mode is set.
            byte[] m_pData = new byte[FireWireAPI.w_GetWidth() * FireWireAPI.w_GetHeight() * 3];

            int result = 0;
            string fileName = getTimeStampFileName() + ".ppm";
            result = FireWireAPI.w_AcquireImage();           
                   
            if (result != 0)
            {
                Console.Write("w_CaptureImage() ");
            }
            else
            {
                FireWireAPI.w_getRGB(m_pData);
                #region ************************ for test, store image on hard disk
                //store on hard disk, PPM has no compression => should be fast
                if (File.Exists(fileName))
                {
                    // An existing file is left untouched: the frame is dropped and no camera event
                    // fires.
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "File already exists: " + fileName);
                    return;
                }
                FileStream file = new FileStream(fileName, FileMode.Create);
                BinaryWriter writer = new System.IO.BinaryWriter(file);

                // Binary PPM header, e.g. "P6\n640 480\n255\n", followed by raw RGB bytes with a
                // maximum of 255. Width and height are read from the device again, so they must
                // still match the buffer size chosen above.
                String tt = "P6\n" + FireWireAPI.w_GetWidth().ToString() + ' ' + FireWireAPI.w_GetHeight().ToString() + "\n" + 255 + "\n";
                // BinaryWriter encodes chars as UTF-8 by default. The header is ASCII, so each
                // char takes one byte.
                writer.Write(tt.ToCharArray());
                // Writes one byte per call, keeping the byte order w_getRGB left in the buffer.
                for (int jj = 0; jj < m_pData.Length; jj++)
                {
                    writer.Write(m_pData[jj]);
                }
                // Closing the writer also closes file, so the next Close has nothing left to do.
                writer.Close();
                file.Close();
                #endregion

                // After a stored frame, listeners get a DEVICE event named CONNECTED through the
                // base FireCameraEvent. A new args object is assigned to the shared cameraEventArg
                // field on each grab.
                cameraEventArg = new CameraDeviceEventArgs();
                cameraEventArg.EventType = CameraDeviceEventArgs.CameraEventTypes.DEVICE;
                cameraEventArg.EventName = CameraDeviceEventArgs.CameraEventNames.CONNECTED;
                FireCameraEvent(cameraEventArg);
                return;
            }
            // Reached only after a failed acquire, so this test is always true here.
            if (result != 0)
            {
                Console.WriteLine("Error grabImage: " + errorHandler((uint)result));
            }
            return;
        }
        public ElbeRen.Image grabImageTest()
        {   
            int width = FireWireAPI.w_GetWidth();
            int height = FireWireAPI.w_GetHeight();
            int result = 0;
           
            String fileName = ("c://test_" + System.DateTime.Now.Hour+ "_"+ System.DateTime.Now.Minute + "_" + System.DateTime.Now.Second + "_" + System.DateTime.Now.Millisecond + ".jpg");

            ElbeRen.Image grabImage = new ElbeRen.Image(this.DeviceName,fileName);

            // Uses w_CaptureImage, unlike GrabImage, which uses w_AcquireImage.
            result = FireWireAPI.w_CaptureImage();
                    
            if (result != 0)
            {
                Console.Write("w_CaptureImage() ");
            }else{

                // The returned pointer is discarded, so the Image holds only the name and no pixel
                // data.
                FireWireAPI.w_get_m_pData();
               
                // The returned Image carries the device name and the timestamped name. Nothing is
                // written to that path.
                return(grabImage);
            }
            if (result != 0)
            {
                Console.WriteLine("Error grabImage: " + errorHandler((uint)result));
            }
            // null signals a failed capture.
            return null;
        }
        /// <summary>
        /// disconnect...
        /// </summary>
        public override void Disconnect()
        {
            // Only a 0 result clears IsConnected. After a failure the flag keeps its previous
            // value.
            int result = FireWireAPI.w_StopImageAcquisition();
            if (result != 0)
            {
                Console.Write("w_StopImageCapture() ");
            }else{
                IsConnected = false;
                return;
            }
            Console.WriteLine("Error disconnect: " + errorHandler((uint)result));
        }
        /// <summary>
        /// get current parameter from device
        /// </summary>
        /// <param name="aParameterName"></param>
        /// <returns></returns>
        public override DeviceParameter GetParameter(String aParameterName)
        {
            // first check if this parameter is a base parameter
            DeviceParameter __par = base.GetBaseParameter(aParameterName);
            // Base parameters are checked first, so a camera-specific name that equals a base name
            // is never reached.
            if (__par != null)
                return __par;
            // else contiue to find out camera specific parameter value/state
            if ((parameterTabel.ContainsKey(aParameterName)))
            {
                // Only names in parameterTabel reach the switch. Brightness and white balance
                // therefore return null when buildParameterList skipped them as not present.
                switch (aParameterName)
                {
                    // Each getter re-reads the device, updates the DeviceParameter already stored
                    // in the table, and returns that same object.
                    case FIREWIRE_PAR_IMAGE_TYPE: return getImageType();
                    case FIREWIRE_PAR_BRIGHTNESS: return getBrightness();
                    case FIREWIRE_PAR_WB_BLUE_GAIN: return getWBBlueGain();
                    case FIREWIRE_PAR_WB_VIOLET_GAIN: return getWBVioletGain();

                    default:
                        Console.WriteLine("Not a valid parameter for this device: " + aParameterName);
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The device reports both white-balance channels in one PAR_STRUCT. updateParameter puts
        /// value1 into ValueInt, which is then replaced with value2 for violet, while getWBBlueGain
        /// keeps value1.
        /// </summary>
        private DeviceParameter getWBVioletGain()
        {
            DeviceParameter __par = ((DeviceParameter)parameterTabel[FIREWIRE_PAR_WB_VIOLET_GAIN]);
            ImageFormat.PAR_STRUCT __tempPar = new ImageFormat.PAR_STRUCT();
             FireWireAPI.w_GetWhiteBalance(ref __tempPar);
            updateParameter(__par, __tempPar);
            __par.ValueInt = __tempPar.value2;
            return __par;
        }

        private DeviceParameter getWBBlueGain()
        {
            DeviceParameter __par = ((DeviceParameter)parameterTabel[FIREWIRE_PAR_WB_BLUE_GAIN]);
            ImageFormat.PAR_STRUCT __tempPar = new ImageFormat.PAR_STRUCT();
            FireWireAPI.w_GetWhiteBalance(ref __tempPar);
            updateParameter(__par, __tempPar);
            return __par;
        }

        private DeviceParameter getBrightness()
        {
            DeviceParameter __par = ((DeviceParameter)parameterTabel[FIREWIRE_PAR_BRIGHTNESS]);
            ImageFormat.PAR_STRUCT __tempPar = new ImageFormat.PAR_STRUCT();
            FireWireAPI.w_GetBrightnessPar(ref __tempPar);
            updateParameter(__par, __tempPar);
            return __par;
        }

        private DeviceParameter getImageType()
        {
            ImageFormat.ImageType __currentImageType = new ImageFormat.ImageType();
            DeviceParameter __par = ((DeviceParameter)parameterTabel[FIREWIRE_PAR_IMAGE_TYPE]);
            __currentImageType.IFormat = FireWireAPI.w_GetVideoFormat();
            __currentImageType.IMode = FireWireAPI.w_GetVideoMode();
            // Reading the image type also overwrites CurrentImageType with the format and mode the
            // device reports.
            this.CurrentImageType = __currentImageType;
            // The display text is the FORMAT_LIST entry for that format/mode pair.
            __par.ValueString = (String)ImageFormat.FORMAT_LIST[this.CurrentImageType];
            return __par;
        }

        /// <summary>
        /// set new parameter...
        /// </summary>
        /// <param name="aParameter"></param>
        public override bool SetParameter(DeviceParameter aParameter)
        {
            // first check if this parameter is a base parameter
            if (base.SetBaseParameter(aParameter))
                return true;
            // Each setter runs before ReplaceParamterInTable, so its comparisons see the table
            // entry as it stood before this call. A return of true means the name was recognized.
            switch (aParameter.ParameterName)
            {
                case FIREWIRE_PAR_IMAGE_TYPE: { setImageType(aParameter); base.ReplaceParamterInTable(aParameter); break; }
                case FIREWIRE_PAR_BRIGHTNESS: { setBrightness(aParameter); base.ReplaceParamterInTable(aParameter); break; }
                case FIREWIRE_PAR_WB_BLUE_GAIN: { setWBBlueGain(aParameter); base.ReplaceParamterInTable(aParameter); break; }
                case FIREWIRE_PAR_WB_VIOLET_GAIN: { setWBVioletGain(aParameter); base.ReplaceParamterInTable(aParameter); break; }
                default:
                    Console.WriteLine("Not a valid parameter for this device: " + aParameter.ParameterName);
                    return false;
            }
            return true;
              
        }
 
        private void setWBVioletGain(DeviceParameter wbVioletGain)
        {
            DeviceParameter __currentWBVioletGain = ((DeviceParameter)parameterTabel[wbVioletGain.ParameterName]);
            DeviceParameter __currentWBBlueGain = ((DeviceParameter)parameterTabel[FIREWIRE_PAR_WB_BLUE_GAIN]);
            // Both channels share one auto flag, so a change here is also copied onto the stored
            // blue gain parameter.
            if (__currentWBVioletGain.StatusAutoManual != wbVioletGain.StatusAutoManual)
            {
                FireWireAPI.w_SetWhiteBalanceAuto(wbVioletGain.StatusAutoManual);
                __currentWBBlueGain.StatusAutoManual = wbVioletGain.StatusAutoManual;
            }
            if (__currentWBVioletGain.ValueInt != wbVioletGain.ValueInt)
            {
                // w_SetWhiteBalance takes both channels at once. The blue value comes from the
                // stored blue parameter.
                FireWireAPI.w_SetWhiteBalance(__currentWBBlueGain.ValueInt, wbVioletGain.ValueInt);
            } 
        }

        private void setWBBlueGain(DeviceParameter wbBlueGain)
        {
            DeviceParameter __currentWBBlueGain = ((DeviceParameter)parameterTabel[wbBlueGain.ParameterName]);
            DeviceParameter __currentWBVioletGain = ((DeviceParameter)parameterTabel[FIREWIRE_PAR_WB_VIOLET_GAIN]);
            // Mirrors setWBVioletGain: a shared auto-flag change is copied onto the stored violet
            // parameter.
            if (__currentWBBlueGain.StatusAutoManual != wbBlueGain.StatusAutoManual)
            {
                FireWireAPI.w_SetWhiteBalanceAuto(wbBlueGain.StatusAutoManual);
                __currentWBVioletGain.StatusAutoManual = wbBlueGain.StatusAutoManual;
            }
            if (__currentWBBlueGain.ValueInt != wbBlueGain.ValueInt)
            {
                // The violet half of the call comes from the stored violet parameter.
                FireWireAPI.w_SetWhiteBalance(wbBlueGain.ValueInt, __currentWBVioletGain.ValueInt);
            } 
        }

        private void setBrightness(DeviceParameter parameter)
        {
            DeviceParameter __currentPar = ((DeviceParameter)parameterTabel[parameter.ParameterName]);
            // The auto flag and the value are each sent only when they differ from the stored
            // entry. An unchanged request makes no device call.
            if (__currentPar.StatusAutoManual != parameter.StatusAutoManual)
            {
                FireWireAPI.w_SetBrightnessAuto(parameter.StatusAutoManual);
            }
            if (__currentPar.ValueInt != parameter.ValueInt)
            {
                FireWireAPI.w_SetBrightness(parameter.ValueInt);
            }
        }

        private void setImageType(DeviceParameter parameter)
        {
            // The display string is turned back into a format/mode pair by ReverseLookup on
            // FORMAT_LIST.
            this.CurrentImageType = (ImageFormat.ImageType)ImageFormat.FORMAT_LIST.ReverseLookup(parameter.ValueString);
           
            // The sequence is: capture one frame, stop capture, set format, set mode, restart
            // capture. Each step needs the previous one to return 0, and unlike
            // prepareForImageCapture no frame rate is set. A failure after the stop leaves capture
            // stopped.
            int result = FireWireAPI.w_CaptureImage();

            if (result != 0)
            {
                Console.Write("w_CaptureImage() ");
            }
            else
            {
                result = FireWireAPI.w_StopImageCapture();
                if (result != 0)
                {
                    Console.Write("w_StopImageCapture() :");
                }
                else
                {
                    result = FireWireAPI.w_SetVideoFormat((ulong)this.CurrentImageType.IFormat);
                    if (result != 0)
                    {
                        Console.Write("w_SetVideoFormat() :");
                    }
                    else
                    {
                        result = FireWireAPI.w_SetVideoMode((ulong)this.CurrentImageType.IMode);
                        if (result != 0)
                        {
                            Console.Write("w_SetVideoModee() :");
                        }
                        else
                        {
                                result = FireWireAPI.w_StartImageCapture();

                                if (result != 0)
                                {
                                    Console.Write("w_StartImageCapture() :");
                                }else{
                                    return;
                                }
                        }
                    }
                }
            }
            // CurrentImageType was already replaced at the start, so after a failure it may name a
            // type the device is not using.
            Console.WriteLine("Error setImageType: " +  errorHandler((uint)result));

        }
        /// <summary>
        /// find error, error will be convert in a string
        /// </summary>
        /// <param name="errorID"></param>
        /// <returns></returns>
        public static String errorHandler(uint errorID)
        {
            // Public and static so that FireWireCameraDeviceManager can format its error codes
            // too.
            String result = "ERROR, Component: " + stringValueLookUp(error.ERROR_LIST, errorID);
            return result;
        }
        private void buildParameterList()
        {
            // The image type is a manual-only text choice. Its current value comes from the
            // CurrentImageType set by prepareForImageCapture.
            DeviceParameter __ImageTypesParameter = new DeviceParameter(FIREWIRE_PAR_IMAGE_TYPE);
            __ImageTypesParameter.Present = true;
            __ImageTypesParameter.IsNumericParameter = false;
            __ImageTypesParameter.Manual = true;
            __ImageTypesParameter.Auto = false;
            __ImageTypesParameter.ValueString = (String)ImageFormat.FORMAT_LIST[CurrentImageType];
            __ImageTypesParameter.ValueNameList = new ArrayList();
   
            // The offered names follow the order of ImageTypeTable.
            foreach (ImageFormat.ImageType temp in ImageTypeTable)
            {
                __ImageTypesParameter.ValueNameList.Add(ImageFormat.FORMAT_LIST[temp]);
        
            }
            addParameter(__ImageTypesParameter);
            // now add additional parameters, which are not standard,  e.g. geometry, ...
            ImageFormat.PAR_STRUCT __tempPar = new ImageFormat.PAR_STRUCT();
            FireWireAPI.w_GetBrightnessPar(ref __tempPar);
            // Brightness becomes a parameter only if the device reports it present.
            if (__tempPar.present)
            {
                DeviceParameter __brightnessParameter = new DeviceParameter(FIREWIRE_PAR_BRIGHTNESS);
                __brightnessParameter.Present = true;
                __brightnessParameter.IsNumericParameter = true;
                updateParameter(__brightnessParameter, __tempPar);
                addParameter(__brightnessParameter);
            }
            // __tempPar is reused here and filled again by reference. One query yields both
            // parameters: blue from value1 and violet from value2.
            FireWireAPI.w_GetWhiteBalance(ref __tempPar);
            if (__tempPar.present)
            {
                DeviceParameter __wbBlueGrainParameter = new DeviceParameter(FIREWIRE_PAR_WB_BLUE_GAIN);
                __wbBlueGrainParameter.Present = true;
                __wbBlueGrainParameter.IsNumericParameter = true;
                updateParameter(__wbBlueGrainParameter, __tempPar);
                addParameter(__wbBlueGrainParameter);
                DeviceParameter __wbVioletGrainParameter = new DeviceParameter(FIREWIRE_PAR_WB_VIOLET_GAIN);
                __wbVioletGrainParameter.Present = true;
                __wbVioletGrainParameter.IsNumericParameter = true;
                updateParameter(__wbVioletGrainParameter, __tempPar);
                __wbVioletGrainParameter.ValueInt = __tempPar.value2;
                addParameter(__wbVioletGrainParameter);
            }
        }

        /// <summary>
        /// Copies the device's range and auto/manual flags. ValueInt always comes from value1, so
        /// callers that need value2 overwrite it afterwards.
        /// </summary>
        private void updateParameter(DeviceParameter parameter, ImageFormat.PAR_STRUCT par)
        {
            parameter.ValueInt = par.value1;
            parameter.Max = par.max;
            parameter.Min = par.min;
            parameter.Manual = par.manual;
            parameter.Auto = par.autoset;
            parameter.Present = par.present;
            parameter.StatusAutoManual = par.statusAutoManual;

        }
        /// <summary>
        /// Streaming is not supported here. Both streaming calls only post an ERROR message.
        /// </summary>
        public override void startStreaming()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Not implemented yet.");
        }

        public override void stopStreaming()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Not implemented yet.");
        }
    }
}
