/*
 * Captures single still frames from a DirectShow video capture device and exposes the device's
 * video processing and camera control settings as named parameters. Connect builds and runs a
 * filter graph through SetupGraph, which joins the device, and a smart tee when the device has no
 * preview pin, to a sample grabber forced to RGB24, then fills the parameter tables from the
 * device filter. GrabImage calls Click, which arms m_WantOne and waits on m_PictureReady until
 * BufferCB copies one frame into m_ipBuffer and signals the event. That frame is wrapped in a
 * Bitmap, optionally saved as JPEG, cloned and delivered through a camera event. A background
 * thread reads graph events and reports device loss. CloseInterfaces stops the graph and releases
 * its COM objects, and SetupGraph calls it before building a new graph.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

using DirectShowLib;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32.SafeHandles;

namespace DirectShowDeviceLib
{
	///<summary>
	/// This class holds all the DirectShow webcam specific code
	///</summary>
	public class DirectShowCameraDevice : ElbeRen.CameraDevice, DirectShowLib.ISampleGrabberCB, IDisposable 
	{
		#region parameter names
		/// <summary>
		/// Name of the string parameter that lists the selectable capture formats; GetParameter and
		/// SetParameter handle it apart from the numeric device properties.
		/// </summary>
		public const string DIRECTSHOW_PAR_IMAGE_TYPE = "Image Type";
		#endregion
		
        #region flags and values
        private ElbeRen.CameraDeviceEventArgs cameraEventArg;
	    #endregion
	    
		#region member variables
		/// <summary>
		/// VideoProcAmpProperty names that route a parameter to the video processing interface;
		/// only membership is checked, so names appended again on each Connect do not change
		/// routing.
		/// </summary>
		private ArrayList iamVideoControlPropertyNames = new ArrayList();
		/// <summary>
		/// CameraControlProperty names that route a parameter to the camera control interface; both
		/// BuildVideoParameters and BuildCameraParameters append to it.
		/// </summary>
		private ArrayList iamCameraControlPropertyNames = new ArrayList();
		
		/// <summary>
		/// Device whose moniker and name SetupGraph uses to add the source filter, so it must be
		/// set before Connect.
		/// </summary>
		public DsDevice  capDevice;
		/// <summary>
		/// Frame buffer returned by Click; it lives only while GrabImage wraps it in a Bitmap and
		/// is freed after the clone.
		/// </summary>
		private IntPtr m_ip = IntPtr.Zero;
		/// <summary>
		/// Destination of the BufferCB copy, allocated anew by each Click with |stride| × height
		/// bytes.
		/// </summary>
		private IntPtr m_ipBuffer = IntPtr.Zero;
		/// <summary>
		/// Capture source filter of the current graph; it is also cast to IAMVideoProcAmp and
		/// IAMCameraControl for parameter access.
		/// </summary>
		private IBaseFilter m_dev = null;
		private IFilterGraph2 m_graphBuilder = null;
		/// <summary>
		/// One AMMediaType per stream capability of the capture pin, in capability order;
		/// CloseInterfaces frees and clears them.
		/// </summary>
		private ArrayList mediaTypeList = new ArrayList();
		/// <summary>
		/// Display strings of the VideoInfo capabilities, parallel to videoFormatCapsIndexList; for
		/// example, if capabilities 0 and 2 are VideoInfo and 1 is not, this list has two entries.
		/// </summary>
		private ArrayList videoFormatStringList = new ArrayList();
		/// <summary>
		/// Capability index for each display string; in the same example it holds 0 and 2, so list
		/// position 1 selects capability 2.
		/// </summary>
		private ArrayList videoFormatCapsIndexList = new ArrayList();
		/// <summary>
		/// Signalled by BufferCB once a frame has been copied; Click resets it and waits on it.
		/// </summary>
		ManualResetEvent m_PictureReady = null;
		/// <summary>
		/// Capture pin of the device, used only on the smart tee path to feed the tee.
		/// </summary>
		private IPin m_PinDev = null;
		/// <summary>
		/// Pin that feeds the sample grabber: the device's own preview pin, or the tee's Preview
		/// output.
		/// </summary>
		private IPin m_pinStill = null;
		private DsROTEntry m_rot = null;
		/// <summary>
		/// Bytes per row, computed in SaveSizeInfo as width × bytes per pixel; 640 pixels at 24
		/// bits give 1920.
		/// </summary>
		private int m_sampleGrabberStride = 0;
		/// <summary>
		/// Set only when the device has its own preview pin; Click then triggers the still through
		/// SetMode.
		/// </summary>
		private IAMVideoControl m_VidControl = null;
		IMediaEventEx mediaEventEx;
		IMediaEvent mediaEvent;
		private int m_videoHeight = 0;
		private IAMVideoProcAmp m_VideoProcAmp = null;
		private IAMCameraControl m_CameraProcAmp = null;
		private int m_videoWidth = 0;
		/// <summary>
		/// Armed by Click so that BufferCB copies the next frame only; BufferCB clears it before
		/// copying.
		/// </summary>
		private bool m_WantOne = false;
		/// <summary>
		/// Loop condition of EventWait; CloseInterfaces sets it and SetupGraph clears it before
		/// starting a new listener.
		/// </summary>
		private bool stopReceivingEvents = false;
		private bool saveImageToFile = true;
		private string mediaTypeString = "unknown";
		/// <summary>
		/// Capability number the last Connect succeeded with, or -1 when neither the request nor
		/// the fallback worked.
		/// </summary>
		private int currentMediaType = -1;

		#endregion

        public DirectShowCameraDevice(string aDeviceName) : base(aDeviceName)
        {
            // Selects the DirectShow settings group for the base class.
            settingsGroupDevice = ElbeRen.Settings.GROUP_DEVICE_DIRECT_SHOW;
        }

        public Size GetResolution()
        {
            // Returns the size last stored by UpdateVideoDimensions or SaveSizeInfo, which is 0 ×
            // 0 before a graph has been built.
            return new Size(m_videoWidth, m_videoHeight);
        }

        #region IDisposable Members

		public void Dispose()
		{
			// Stops the graph and releases COM objects first; the event is closed afterwards so no
			// waiter is left on a running graph.
			CloseInterfaces();
			if (m_PictureReady != null)
			{
				m_PictureReady.Close();
			}
		}

		#endregion
		
        #region CameraDevice overrided methods
		int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
		{
			// ConfigureSampleGrabber selects callback mode 1, so frames arrive through BufferCB;
			// any sample passed here is only released.
			Marshal.ReleaseComObject(pSample);
			return 0;
		}

		// DirectX generates a callback when a new image from the camera is avaible
		int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
		{
		    // Runs on the graph's streaming thread for every frame; the copy assumes BufferLen
		    // fits the |stride| × height bytes that Click allocated.
		    if (m_WantOne)
			{
				try
				{
					// Cleared before the copy so later frames are ignored until Click arms the
					// flag again.
					m_WantOne = false;
					CopyMemory(m_ipBuffer, pBuffer, BufferLen);
					// Wakes the WaitOne in Click.
					m_PictureReady.Set();	
				}
				catch (Exception e)
				{
					// Errors are reported rather than thrown back into the DirectShow callback.
					ElbeRen.MessageHandler.Instance.ExceptionOccured("DirectShowCameraDevice.ISampleGrabberCB.BufferCB", e);
				}
			}
			return 0;
		}

        /// <summary>
        /// When true, GrabImage writes each frame to a JPEG file as well as firing the event; the
        /// default is true.
        /// </summary>
        public bool SaveImageToFile
        {
		    get {
			    return this.saveImageToFile;
		    }
		    set {
			    this.saveImageToFile = value;
		    }
        }

        /// <summary>
        /// Grabs numberOfImages frames one after another, sleeping sleepTime milliseconds after
        /// each; every frame fires its own event, and zero or a negative count grabs nothing.
        /// </summary>
        public override void GrabImage(int numberOfImages)
        {
            ElbeRen.Image image = new ElbeRen.Image(DeviceName, "");

            for (int i = 0; i < numberOfImages; i++)
            {
                GrabImage();
                System.Threading.Thread.Sleep(this.sleepTime);
            }
        }

		public override void  GrabImage(String aMessage)
		{
			// Frees a buffer left from an earlier grab before Click allocates a new one.
			if (m_ip != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(m_ip);
				m_ip = IntPtr.Zero;
			}
			m_ip = Click();
			// The Bitmap reads the unmanaged RGB24 buffer directly, using the width, height and
			// stride taken from the grabber's connected format.
			Bitmap tmpImg = new Bitmap(m_videoWidth, m_videoHeight, m_sampleGrabberStride, PixelFormat.Format24bppRgb, m_ip);
			// Rotate180FlipX equals a vertical flip, which turns the bottom-up rows of the RGB DIB
			// upright.
			tmpImg.RotateFlip(RotateFlipType.Rotate180FlipX);
			
			string fileName;
			if (saveImageToFile)
            {
                // The timestamp-based name gets a .jpg extension and the image is encoded as JPEG.
                fileName = getTimeStampFileName() + ".jpg";
                tmpImg.Save(fileName, ImageFormat.Jpeg);
            }
			// img is what event listeners receive; tmpImg and the unmanaged buffer behind it are
			// released below.
			Bitmap img = (Bitmap)tmpImg.Clone();
			
			if (m_ip != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(m_ip);
				m_ip = IntPtr.Zero;
			}
			tmpImg.Dispose();
			tmpImg = null;
			
			// The event carries the cloned frame as EventData and the caller's text as
			// EventMessage.
			ElbeRen.CameraDeviceEventArgs cameraEventArg = new ElbeRen.CameraDeviceEventArgs() { EventType = ElbeRen.CameraDeviceEventArgs.CameraEventTypes.ImageGrabed, EventName = ElbeRen.CameraDeviceEventArgs.CameraEventNames.ImageGrabed, EventData = img, EventMessage = aMessage };
            this.FireCameraEvent(cameraEventArg);
		}
		
		public override void GrabImage()
		{
		    // Uses "non" as the event message.
		    GrabImage("non");
		}
		
		/// <summary>
		/// Redraws src into a new bitmap of the requested pixel format, for example converting a
		/// 24bpp frame to 32bpp, at the same size.
		/// </summary>
		public static Bitmap ImageClone(Bitmap src, PixelFormat format)
		{
		    int width  = src.Width;
		    int height = src.Height;
		    Bitmap bmp = new Bitmap(width, height, format);
		    Graphics g = Graphics.FromImage(bmp);
		    g.DrawImage(src, 0, 0, width, height);
		    g.Dispose();

		    return bmp;
		}
	        
        
	    public override void Connect()
	    {
			// Connects with capability 0 of the capture pin.
			Connect(0);
	    }
	    
	    /// <summary>
        /// Connect to the device with the given media type. Set default sizes info, frame rate.
        /// </summary>
	    public void Connect(int aMediaTypeNumber)
	    {
	        // Tries the requested capability first; if graph setup throws, it retries with
	        // capability 0.
	        try {
		        SetupGraph(capDevice, aMediaTypeNumber);
				currentMediaType = aMediaTypeNumber;
				// The event is created after the graph runs; frames arriving earlier are ignored
				// because m_WantOne is still false.
				m_PictureReady = new ManualResetEvent(false);
	        }
	        catch(Exception e)
	        {
	            try {
	                ElbeRen.MessageHandler.Instance.ExceptionOccured("DirectShowDeviceLib.Connect(" + aMediaTypeNumber + ")", e);
	                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "Will connect with aMediaTypeNumber 0.");
	                // Fallback graph with capability 0.
	                SetupGraph(capDevice, 0);
	                currentMediaType = 0;
					m_PictureReady = new ManualResetEvent(false);
	            }
	            catch(Exception)
	            {
	            	currentMediaType = -1;
	                // Logs the exception of the first attempt, then disposes the device and
	                // rethrows the exception of the fallback attempt.
	                ElbeRen.MessageHandler.Instance.ExceptionOccured("DirectShowDeviceLib.Connect(0)", e);
	                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, "Can not connect camera.");
	                this.Dispose();
	                throw;
	            }
	        }
	    	// Parameters are built after SetupGraph because they read m_dev, which SetupGraph
	    	// assigns.
	    	BuildVideoParameters();
	    	BuildCameraParameters();
	        setParametersFromXMLfile();
		    IsConnected = true;
	    }
		#endregion

		#region private class methods
		/// <summary>
		/// Casts the device filter to IAMVideoProcAmp and turns each supported property into a
		/// numeric DeviceParameter, mapping its name to the enum value in parameterProcAmpTable. It
		/// then reads every stream capability of the "Capture" pin into mediaTypeList and builds
		/// the Image Type parameter from the VideoInfo ones. The cast throws InvalidCastException
		/// when the filter lacks the interface, which aborts Connect after the graph is running.
		/// </summary>
		private void BuildVideoParameters()
		{
			m_VideoProcAmp = (IAMVideoProcAmp)m_dev;

			iamVideoControlPropertyNames.AddRange(Enum.GetNames(typeof(VideoProcAmpProperty)));
			iamCameraControlPropertyNames.AddRange(Enum.GetNames(typeof(CameraControlProperty)));

			int hr;

			int min, max, step, def;
			VideoProcAmpFlags flags;

			if (m_dev is IAMCameraControl)
			{
				IAMCameraControl cp = (IAMCameraControl)m_dev;
				CameraControlFlags cameraFlags;
				
				hr = cp.GetRange(CameraControlProperty.Exposure, out min, out max, out step, out def, out cameraFlags);
			}
			
            var values = Enum.GetValues(typeof (VideoProcAmpProperty));
			foreach (VideoProcAmpProperty p in values)
			{
				// Unsupported properties are skipped silently; any other failing HRESULT throws.
				hr = m_VideoProcAmp.GetRange(p, out min, out max, out step, out def, out flags);
				if (0 != hr)
				{
				    if (hr != DsResults2.E_PropIDUnsupported)
				    {
					    DsError.ThrowExceptionForHR(hr);
				    }
				}
				else
				{
					int value;
					// Get the related values of the property.
					hr = m_VideoProcAmp.Get(p, out value, out flags);
					DsError.ThrowExceptionForHR(hr);
					
					ElbeRen.DeviceParameter parameter = new ElbeRen.DeviceParameter(p.ToString());
					parameter.Present = true;
					parameter.IsNumericParameter = true;
					parameter.ValueInt = value;
					parameter.NumericDefaultValue.Value = def;
					parameter.Max = max;
					parameter.Min = min;
					// Flags are compared for exact equality, so a value with both bits set counts
					// as neither manual nor auto.
					parameter.Manual = flags == VideoProcAmpFlags.Manual;
					parameter.Auto = flags == VideoProcAmpFlags.Auto;
					parameter.StatusAutoManual = flags == VideoProcAmpFlags.Auto;
					addParameter(parameter);
					
                    // Removing before adding lets a repeated Connect overwrite the mapping instead
                    // of adding a duplicate key.
                    if (parameterProcAmpTable.ContainsKey(parameter.ParameterName))
                    {
                        parameterProcAmpTable.Remove(parameter.ParameterName);
                    }
                    parameterProcAmpTable.Add(parameter.ParameterName, p);
				}
			}

			// kopplingar farst och flodets format beror pa vilken videoingang som valts. Vet ej om man kan andra.
			IAMVideoControl m_videoControl = (IAMVideoControl)m_dev;

			// Without a pin named "Capture" no format list is read and no Image Type parameter is
			// added.
			IPin arg = DsFindPin.ByName(m_dev, "Capture");
			
			if (arg == null)
			{
			    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + " buidlParameters() No capture pin found.");
			    return;
			}

			VideoControlFlags controlFlags;
			// A failing HRESULT from GetCaps aborts the build with an exception.
			hr = m_videoControl.GetCaps(arg, out controlFlags);
			DsError.ThrowExceptionForHR(hr);

			IAMStreamConfig videoStreamConfig = (IAMStreamConfig)arg;

			int piCount;
			int piSize;

			ArrayList asscIndexOfMediaType = new ArrayList();

			// Returns piCount capabilities, each described by a structure of piSize bytes.
			hr = videoStreamConfig.GetNumberOfCapabilities(out piCount, out piSize);
			DsError.ThrowExceptionForHR(hr);
			// The buffer holds all piCount structures; the loop advances pscc by one structure per
			// entry, so with three entries they land at offsets 0, 1 and 2 structure sizes.
			IntPtr pscc = Marshal.AllocCoTaskMem(piCount * piSize);
			DsError.ThrowExceptionForHR(hr);


			mediaTypeList.Clear();
			// piSize shows whether the structures are video or audio capability records.
			if (piSize == Marshal.SizeOf(typeof(VideoStreamConfigCaps)))
			{
				for (int index = 0; index < piCount; index++)
				{
					hr = videoStreamConfig.GetStreamCaps(index, out AMMediaType iMediaType, pscc);
					DsError.ThrowExceptionForHR(hr);
					// These media types stay allocated until CloseInterfaces frees them.
					mediaTypeList.Add(iMediaType);

					DirectShowLib.VideoStreamConfigCaps videoCaps = (VideoStreamConfigCaps)Marshal.PtrToStructure(pscc, typeof(VideoStreamConfigCaps));
					asscIndexOfMediaType.Add(videoCaps);
					pscc = (IntPtr)(pscc.ToInt64() + Marshal.SizeOf(typeof(VideoStreamConfigCaps)));
				}
			}
			else if (piSize == Marshal.SizeOf(typeof(AudioStreamConfigCaps)))
			{
				for (int index = 0; index < piCount; index++)
				{
					hr = videoStreamConfig.GetStreamCaps(index, out AMMediaType iMediaType, pscc);
					DsError.ThrowExceptionForHR(hr);
					DirectShowLib.AudioStreamConfigCaps audioCaps = (AudioStreamConfigCaps)Marshal.PtrToStructure(pscc, typeof(AudioStreamConfigCaps));
					asscIndexOfMediaType.Add(audioCaps);
					pscc = (IntPtr)(pscc.ToInt64() + Marshal.SizeOf(typeof(AudioStreamConfigCaps)));
				}
			}
			else
			{
			    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + "buidlParameters() GetStreamCaps");
			}
			
			// Only VideoInfo formats are listed; the index list maps each list position back to
			// its capability number.
			videoFormatStringList.Clear();
			videoFormatCapsIndexList.Clear();
			foreach (AMMediaType mT in mediaTypeList)
			{
				if (mT.formatType == FormatType.VideoInfo) // VideoInfo
				{
					String s = mediaTypeToString(mT);
					this.videoFormatStringList.Add(s);
					this.videoFormatCapsIndexList.Add(mediaTypeList.IndexOf(mT));
					if (mT.formatType == FormatType.VideoInfo2) // VideoInfo2
					{
						VideoInfoHeader2 videoInfoHeader2 = (VideoInfoHeader2)Marshal.PtrToStructure(mT.formatPtr, typeof(VideoInfoHeader2));
					}
				}
			}
			
			ElbeRen.DeviceParameter imageType = new ElbeRen.DeviceParameter(DirectShowCameraDevice.DIRECTSHOW_PAR_IMAGE_TYPE);
			imageType.Present = true;
			imageType.IsNumericParameter = false;

			imageType.Manual = true;
			imageType.Auto = false;
			// The first listed format is the initial value; with no VideoInfo format, indexing
			// entry 0 throws ArgumentOutOfRangeException.
			imageType.ValueString = (String)this.videoFormatStringList[0];
			
			// The parameter shares the list object, so it sees later rebuilds of the list.
			imageType.ValueNameList = this.videoFormatStringList;
			this.addParameter(imageType);
			return;
		}
		
		/// <summary>
		/// Posts each format as "[index]: text"; the index is the list position, while SetParameter
		/// selects a format by its text.
		/// </summary>
		public void ShowImageTypes()
		{
		    if (videoFormatStringList == null)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "ShowImageTypes(): videoFormatStringList == null");
                return;
            }
		    
		    int i = 0;

	        foreach(String s in this.videoFormatStringList)
	        {
	            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Info, "[" + i + "]: " + s);
	            i++;
	        }
		}

        /// <summary>
        /// Does for IAMCameraControl what BuildVideoParameters does for IAMVideoProcAmp; when the
        /// filter lacks the interface, no camera parameters are made and m_CameraProcAmp stays
        /// null.
        /// </summary>
        private void BuildCameraParameters()
        {
            if (m_dev is IAMCameraControl)
			{
				m_CameraProcAmp = (IAMCameraControl)m_dev;

				iamCameraControlPropertyNames.AddRange(Enum.GetNames(typeof(CameraControlProperty)));

				int hr;

				int min, max, step, def;
				CameraControlFlags flags;

				var values = Enum.GetValues(typeof (CameraControlProperty));
				foreach (CameraControlProperty p in values)
				{
					// Unsupported properties are skipped; any other failing HRESULT throws.
					hr = m_CameraProcAmp.GetRange(p, out min, out max, out step, out def, out flags);
					if (0 != hr)
					{
					    if (hr != DsResults2.E_PropIDUnsupported)
					    {
						    DsError.ThrowExceptionForHR(hr);
					    }
					}
					else
					{
						int value;
						// Get the related values of the property.
						hr = m_CameraProcAmp.Get(p, out value, out flags);
						DsError.ThrowExceptionForHR(hr);
						
						ElbeRen.DeviceParameter parameter = new ElbeRen.DeviceParameter(p.ToString());
						parameter.Present = true;
						parameter.IsNumericParameter = true;
						parameter.ValueInt = value;
						parameter.NumericDefaultValue.Value = def;
						parameter.Max = max;
						parameter.Min = min;
						parameter.Manual = flags == CameraControlFlags.Manual;
						parameter.Auto = flags == CameraControlFlags.Auto;
						parameter.StatusAutoManual = flags == CameraControlFlags.Auto;
						addParameter(parameter);
						
	                    // Removing before adding lets a repeated Connect overwrite the mapping
	                    // instead of adding a duplicate key.
	                    if (parameterProcAmpTable.ContainsKey(parameter.ParameterName))
	                    {
	                        parameterProcAmpTable.Remove(parameter.ParameterName);
	                    }
	                    parameterProcAmpTable.Add(parameter.ParameterName, p);
					}
				}
			}
        }

        /// <summary>
        /// Builds a format label from the VideoInfoHeader at formatPtr, which the caller must
        /// ensure is that structure type. AvgTimePerFrame is in 100 ns units and the division is
        /// integral: 333333 gives 30, so a 640 × 480 24-bit type reads "640x480 (24bits) (30fps)"
        /// followed by the subtype name. An AvgTimePerFrame of zero throws DivideByZeroException.
        /// </summary>
        private String mediaTypeToString(AMMediaType mediaType)
        {
            String s = "";

            DirectShowLib.VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));

            float FPS = 10000000 / videoInfoHeader.AvgTimePerFrame;

            s += videoInfoHeader.BmiHeader.Width.ToString();
            s = s + "x" + videoInfoHeader.BmiHeader.Height.ToString();
            s = s + " (" + videoInfoHeader.BmiHeader.BitCount.ToString() + "bits)";
            s = s + " (" + FPS + "fps)";
            s = s + " " + DsToString.MediaSubTypeToString(mediaType.subType);
            return s;
        }

		/// <summary>
        /// Read a property value of a video processing parameter in the device ans store it in the parameter.
        /// </summary>
        /// <param name="deviceProp">Parameter reference to store the read value.</param>
        private void ReadProcVideoAmpParameter(ElbeRen.DeviceParameter deviceProp)
        {
            int amProcVal;
            VideoProcAmpFlags videoProcFlags;

            int errCode = m_VideoProcAmp.Get((VideoProcAmpProperty)parameterProcAmpTable[deviceProp.ParameterName], out amProcVal, out videoProcFlags);
            DsError.ThrowExceptionForHR(errCode);
            deviceProp.ValueInt = amProcVal;
            deviceProp.StatusAutoManual = videoProcFlags == VideoProcAmpFlags.Auto;
        }

        /// <summary>
        /// Same as ReadProcVideoAmpParameter for camera properties registered by
        /// BuildCameraParameters; it needs m_CameraProcAmp to be set.
        /// </summary>
        private void ReadProcCameraAmpParameter(ElbeRen.DeviceParameter deviceProp)
        {
            int amProcVal;
            CameraControlFlags cameraProcFlags;

            int errCode = m_CameraProcAmp.Get((CameraControlProperty)parameterProcAmpTable[deviceProp.ParameterName], out amProcVal, out cameraProcFlags);
            DsError.ThrowExceptionForHR(errCode);

            deviceProp.ValueInt = amProcVal;
            deviceProp.StatusAutoManual = cameraProcFlags == CameraControlFlags.Auto;
        }

        /// <summary>
        /// Sends ValueInt with the Auto flag when StatusAutoManual is true and the Manual flag
        /// otherwise; a failing HRESULT throws.
        /// </summary>
        private void WriteProcVideoAmpParameter(ElbeRen.DeviceParameter deviceProp)
        {
            VideoProcAmpFlags VidProcFlags;
            if (deviceProp.StatusAutoManual)
            {
                VidProcFlags = VideoProcAmpFlags.Auto;
            }
            else
            {
                VidProcFlags = VideoProcAmpFlags.Manual;
            }

            int errCode = m_VideoProcAmp.Set((VideoProcAmpProperty)parameterProcAmpTable[deviceProp.ParameterName], deviceProp.ValueInt, VidProcFlags);
            DsError.ThrowExceptionForHR(errCode);
        }

        /// <summary>
        /// Camera control counterpart of WriteProcVideoAmpParameter with the same flag choice.
        /// </summary>
        private void WriteProcCameraAmpParameter(ElbeRen.DeviceParameter deviceProp)
        {
            CameraControlFlags flags;
            if (deviceProp.StatusAutoManual)
            {
                flags = CameraControlFlags.Auto;
            }
            else
            {
                flags = CameraControlFlags.Manual;
            }

            int errCode = m_CameraProcAmp.Set((CameraControlProperty)parameterProcAmpTable[deviceProp.ParameterName], deviceProp.ValueInt, flags);
            DsError.ThrowExceptionForHR(errCode);
        }

        /// <summary>
        /// Stops and releases the graph; the parameter tables and format lists remain.
        /// </summary>
        public override void Disconnect()
        {
            CloseInterfaces();
            IsConnected = false;
        }

        /// <summary>
        /// Base parameters are answered first. A name present in parameterTabel is refreshed from
        /// the device before it is returned: Image Type from the capture pin's current format,
        /// numeric properties through the matching control interface. An unknown name returns null.
        /// </summary>
        public override ElbeRen.DeviceParameter GetParameter(String aParameterName)
        {
            ElbeRen.DeviceParameter deviceProp;

            deviceProp = base.GetBaseParameter(aParameterName);
            if (deviceProp != null)
            {
                return deviceProp;
            }
            if (parameterTabel.ContainsKey(aParameterName))
            {
                switch (aParameterName)
                {
                    case DirectShowCameraDevice.DIRECTSHOW_PAR_IMAGE_TYPE:
				        deviceProp = (ElbeRen.DeviceParameter)parameterTabel[aParameterName];
				        IPin tempPin = DsFindPin.ByName(m_dev, "Capture");
					    
					    if (tempPin == null)
					    {
					        ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + "SetParameter() No capture pin found.");
					    }
					    else
					    {
					        IAMStreamConfig tempStreamConfig = (IAMStreamConfig)tempPin;
					        AMMediaType am = new AMMediaType();
				            // Reads the format currently set on the capture pin, which can differ
				            // from the format chosen at Connect.
				            int hr = tempStreamConfig.GetFormat(out am);
					        DsError.ThrowExceptionForHR(hr);
					        deviceProp.ValueString = this.mediaTypeToString(am);
					        // The format block from GetFormat is freed after the label has been
					        // made.
					        DsUtils.FreeAMMediaType(am);
					    }
						break;
                    default:
				        if (iamVideoControlPropertyNames.Contains(aParameterName))
				        {
   				            deviceProp = (ElbeRen.DeviceParameter)parameterTabel[aParameterName];
                            ReadProcVideoAmpParameter(deviceProp);
				        }
				        else if (iamCameraControlPropertyNames.Contains(aParameterName))
				        {
   				            deviceProp = (ElbeRen.DeviceParameter)parameterTabel[aParameterName];
                            ReadProcCameraAmpParameter(deviceProp);
				        }
				        else
				        {
				            // A registered name that belongs to neither interface yields null with
				            // a warning.
				            deviceProp = null;
					        ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + "readProcAmpParameter, Wrong deviceProp.");
				        }
                        break;
                }
                return deviceProp;
            }
            return null;
        }

        /// <summary>
        /// Base parameters are handled first. Image Type is matched by its exact display text and
        /// rebuilds the whole graph with the mapped capability, so in the earlier example the text
        /// at list position 1 builds with capability 2. Numeric properties are written to the
        /// device and then cached. An unknown name or unlisted format text returns false.
        /// </summary>
        public override bool SetParameter(ElbeRen.DeviceParameter aParameter)
        {
            if (base.SetBaseParameter(aParameter))
            {
                return true;
            }

            switch(aParameter.ParameterName)
            {
                case DirectShowCameraDevice.DIRECTSHOW_PAR_IMAGE_TYPE:
                    IMediaControl mediaCtrl = m_graphBuilder as IMediaControl;
			        int index = videoFormatStringList.IndexOf(aParameter.ValueString);
			        if (index < 0)
			        {
			            return false;
			        }
                    // The graph is stopped before SetupGraph tears it down and builds a new one.
                    int hr = mediaCtrl.StopWhenReady();
                    DsError.ThrowExceptionForHR(hr);
					SetupGraph(capDevice, (int)videoFormatCapsIndexList[index]);
                    break;
                default:
		            if (iamVideoControlPropertyNames.Contains(aParameter.ParameterName))
                    {
                        WriteProcVideoAmpParameter(aParameter);
                        // The cache is updated only after the device accepted the value, because a
                        // failed write throws first.
                        ReplaceParamterInTable(aParameter);
                    }    
                    else if (iamCameraControlPropertyNames.Contains(aParameter.ParameterName))
                    {
                        WriteProcCameraAmpParameter(aParameter);
                        ReplaceParamterInTable(aParameter);
                    }    
                    else
                    {
 	                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + "readProcAmpParameter, Wrong deviceProp.");
                        return false;
                    }
                    break;
            }
            return true;
        }
        
        
		/// <summary> 
		/// This method will update the size information based on the media type passed to it.
		/// It should be called whenever the media type is changed.  It also updates the
		/// information member variables, m_videoHeight, m_videoWidth. 
		///</summary>

		private void UpdateVideoDimensions(AMMediaType mediaType)
		{
			// A media type without a format block leaves the stored size and label as they were.
			if (mediaType.formatSize == 0)
			{
				ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + "updateVideoDimensions, no video header exist.");
				return;
			}
			
			VideoInfoHeader video = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
			m_videoWidth = video.BmiHeader.Width;
			m_videoHeight = video.BmiHeader.Height;
			// Label shown by MediaTypeString.
			mediaTypeString = mediaTypeToString(mediaType);
		}
		
        /// <summary>
        /// Closes any earlier graph and creates a new one with the device as its source. If the
        /// device has a preview pin, that pin is used directly; otherwise a smart tee is put after
        /// the capture pin and its Preview output is used. The chosen capability is set on the
        /// device pin, a grabber limited to RGB24 and a renderer are added, and the still pin is
        /// connected to the grabber. Size and stride are then read, an event listener thread is
        /// started and the graph is run.
        /// </summary>
        void SetupGraph(DsDevice dev, int mediaTypeNumber)
		{
			// Reset so that a failed build leaves "unknown".
			mediaTypeString = "unknown";
			int hr;
			ISampleGrabber iSampleGrabber = null;
			IBaseFilter capFilter = null;
			IPin pCapture = null;
			IPin pSampleIn = null;
			IPin pRendererIn = null;
			AMMediaType media = null;
			
			// Make sure we clean up any remaining mess
			CloseInterfaces();

			// New graph for every call; CloseInterfaces has already released the previous one.
			m_graphBuilder = (IFilterGraph2)new FilterGraph();

			try
			{
				// Add the video device
				hr = m_graphBuilder.AddSourceFilterForMoniker(dev.Mon, null, dev.Name, out capFilter);
				// ShowError reports only positive success codes; failures throw on the next line.
				this.ShowError(hr, "hr = m_graphBuilder.AddSourceFilterForMoniker(dev.Mon, null, dev.Name, out capFilter);");
				DsError.ThrowExceptionForHR(hr);
				// Kept for BuildVideoParameters, BuildCameraParameters and GetParameter.
				m_dev = capFilter;

				// CloseInterfaces nulled m_pinStill, so this lookup runs for every new graph.
				if (m_pinStill == null)
				{
				    m_pinStill = DsFindPin.ByCategory(capFilter, PinCategory.Preview, 0);
				}

				if (m_pinStill == null)
				{
					// If there isn't a still image pin, we need to add a smart tee filter for frame grabbing.

					IPin pSmart = null;
					// A null m_VidControl marks the tee path, on which Click does not call
					// SetMode.
					m_VidControl = null;
					var smartFilter = new SmartTee();
					IBaseFilter iSmartTee = (IBaseFilter)smartFilter;
					try
					{
						hr = m_graphBuilder.AddFilter(iSmartTee, "SmartTee");
						this.ShowError(hr, "m_graphBuilder.AddFilter(iSmartTee, \"SmartTee\");");
						DsError.ThrowExceptionForHR(hr);

						// CloseInterfaces nulled m_PinDev, so it is looked up on the new source
						// filter.
						if (this.m_PinDev == null)
						{
						    this.m_PinDev = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
						}

						pSmart = DsFindPin.ByDirection(iSmartTee, PinDirection.Input, 0);

						// The device capture pin feeds the tee's input.
						hr = m_graphBuilder.Connect(m_PinDev, pSmart);
						this.ShowError(hr, "m_graphBuilder.Connect(m_PinDev, pSmart);");
						DsError.ThrowExceptionForHR(hr);

						this.m_pinStill = DsFindPin.ByName(iSmartTee, "Preview");
						pCapture = DsFindPin.ByName(iSmartTee, "Capture");
						// The capability comes from the device pin, not the tee; a number too
						// large makes GetMediaType return null, mediaTypeToString then throws, and
						// Connect retries with 0.
						media = this.GetMediaType(this.m_PinDev, mediaTypeNumber);

						var s2 = mediaTypeToString(media);

						// The format is set on the device pin before anything downstream is
						// connected to the grabber.
						ConfigPin(m_PinDev, media);
					}
					finally
					{
						// Releases the local wrappers; the tee stays in the graph, which keeps its
						// own reference after AddFilter.
						if (this.m_PinDev != pSmart)
						{
							Marshal.ReleaseComObject(pSmart);
						}
						if (m_PinDev != iSmartTee)
						{
							Marshal.ReleaseComObject(iSmartTee);
						}
					}
				}
				else
				{
					// The device's preview pin is used; m_VidControl stays null when the filter
					// lacks IAMVideoControl.
					m_VidControl = capFilter as IAMVideoControl;

					pCapture = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);

					// The chosen capability is set on the preview pin itself.
					media = this.GetMediaType(m_pinStill, mediaTypeNumber);
					ConfigPin(m_pinStill, media);
				}

				// Get a ISampleGrabber object, in C# we have a special class for that.
                iSampleGrabber = new SampleGrabber() as ISampleGrabber;
				// ConfigureSampleGrabber runs next, before connection, so the grabber accepts only
				// Video/RGB24.
				IBaseFilter baseGrabFltr = iSampleGrabber as IBaseFilter;
				
				// Configure the SampleGrabber.
				ConfigureSampleGrabber(iSampleGrabber);

				// Input pin of the grabber, connected to the still pin below.
				pSampleIn = DsFindPin.ByDirection(baseGrabFltr, PinDirection.Input, 0);

				IBaseFilter iRenderer = new VideoRendererDefault() as IBaseFilter;
				this.ShowError(hr, " IBaseFilter pRenderer = new VideoRendererDefault() as IBaseFilter;");
				hr = m_graphBuilder.AddFilter(iRenderer, "Renderer");
				this.ShowError(hr, "  hr = m_graphBuilder.AddFilter(pRenderer, \"Renderer\");");
				DsError.ThrowExceptionForHR(hr);

				// Get Pin object.
				pRendererIn = DsFindPin.ByDirection(iRenderer, PinDirection.Input, 0);

				// The grabber is added after the renderer but before any connection to it.
				hr = m_graphBuilder.AddFilter(baseGrabFltr, "Ds.NET Grabber");
				this.ShowError(hr, "m_graphBuilder.AddFilter(baseGrabFlt, \"Ds.NET Grabber\");");
				DsError.ThrowExceptionForHR(hr);

				
				// Both branches connect the same pins; only the message text differs.
				if (m_VidControl == null)
				{
					hr = m_graphBuilder.Connect(m_pinStill, pSampleIn);
					this.ShowError(hr, "1 m_graphBuilder.Connect(m_pinStill, pSampleIn);");
					DsError.ThrowExceptionForHR(hr);
				}
				else
				{
                    hr = m_graphBuilder.Connect(m_pinStill, pSampleIn);
                    this.ShowError(hr, "2 m_graphBuilder.Connect(m_pinStill, pSampleIn);");
					DsError.ThrowExceptionForHR(hr);
				}

                // Takes the requested format's size and label; SaveSizeInfo then overwrites width
                // and height with the grabber's connected format and also sets the stride.
                this.UpdateVideoDimensions(media);

				// Frees the media type from GetMediaType after its label has been stored.
				DsUtils.FreeAMMediaType(media);

				SaveSizeInfo(iSampleGrabber);

				mediaEvent = m_graphBuilder as IMediaEvent;
				if (mediaEvent != null)
				{
					// Cleared so the new listener loops; CloseInterfaces set it to stop the
					// previous one.
					stopReceivingEvents = false;
					Thread eventWaitThread = new Thread(new ThreadStart(EventWait))
					{
						Name = "DirectShowCameraDevice Event listener"
					};
					eventWaitThread.Start();
				}

				IMediaControl mediaCtrl = m_graphBuilder as IMediaControl;
				
				// Streaming starts here; BufferCB is called for each frame but copies only when
				// Click has armed it.
				hr = mediaCtrl.Run();
				this.ShowError(hr, "mediaCtrl.Run();");
				DsError.ThrowExceptionForHR(hr);
			}
			finally
			{
				// Release COM objects immediately.
				if (iSampleGrabber != null)
				{
					// Releases only local references; the graph keeps the grabber and the other
					// filters alive.
					Marshal.ReleaseComObject(iSampleGrabber);
					iSampleGrabber = null;
				}
				if (pCapture != null)
				{
					Marshal.ReleaseComObject(pCapture);
					pCapture = null;
				}
				if (pRendererIn != null)
				{
					Marshal.ReleaseComObject(pRendererIn);
					pRendererIn = null;
				}
				if (pSampleIn != null)
				{
					Marshal.ReleaseComObject(pSampleIn);
					pSampleIn = null;
				}
			}
		}
		
		void ShowError(int hr, String aMessage)
        {
           // Only positive HRESULTs are reported, such as S_FALSE (1); negative failure codes are
           // left to DsError.ThrowExceptionForHR.
           if (hr > 0)
           {
	            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, "DirectShowCameraDevice: " + aMessage);
           }
        }
        
        public String MediaTypeString
        {
        	get {
			    // Label of the last format set by UpdateVideoDimensions, or "unknown" after a
			    // failed build.
			    return this.mediaTypeString;
		    }
        }

		public int CurrentMediaType
		{
			get {
			    // Capability number from the last Connect, -1 after a failed one.
			    return this.currentMediaType;
		    }
		}

		/// <summary> 
		/// This is the listener thread, uses the IMediaEvent Interface to get events and raise events.
		/// </summary>
		private void EventWait()
		{
			// Each loop wraps the graph's event handle without taking ownership, so disposing the
			// wrapper does not close the handle. Waiting at most 500 ms keeps the stop flag
			// checked about twice a second. On a signal it drains the event queue until GetEvent
			// returns non-zero, and only DeviceLost is acted on.
			while(!this.stopReceivingEvents)
			{
				IntPtr p;
				var hr = mediaEvent.GetEventHandle(out p);
				DsError.ThrowExceptionForHR(hr);

				using (var safeWaitHandle = new SafeWaitHandle(p, false))
				using (var autoResetEvent = new AutoResetEvent(false) { SafeWaitHandle = safeWaitHandle })
				{
					if (WaitHandle.WaitAll(new[] { autoResetEvent }, 500))
					{
						do
						{
							hr = mediaEvent.GetEvent(out EventCode evCode, out int lParam1, out int lParam2, 500);
							// Event parameters are freed as GetEvent requires, for every event
							// whether handled or not.
							mediaEvent.FreeEventParams(evCode, lParam1, lParam2);

							if (hr == 0)
							{
							    switch(evCode)
							    {
							    	case EventCode.DeviceLost:
										  // The event type is ImageGrabed with the name
										  // DeviceLost, so listeners must check EventName to tell
										  // the two apart.
										  ElbeRen.CameraDeviceEventArgs eventArgs = new ElbeRen.CameraDeviceEventArgs() { EventType = ElbeRen.CameraDeviceEventArgs.CameraEventTypes.ImageGrabed, EventName = ElbeRen.CameraDeviceEventArgs.CameraEventNames.DeviceLost, EventMessage = "DirectShowEvent: " + EventCode.DeviceLost };
                                          this.FireCameraEvent(eventArgs);
							    		break;
							    	default:
							    		break;
							    }
							}
						} while(hr == 0);
					}
				}
			}
		}

		/// <summary> 
		/// Configure the PIN to have the correct size and format.
		/// </summary>
		/// <param name="pStill"> Still pin found on the video device.</param>
		/// <param name="media"> AMMediaType struct to use to connect. </param>
		private void ConfigPin(IPin pStill, AMMediaType media)
		{
			int hr;

		    // The pin must implement IAMStreamConfig; otherwise the cast gives null and SetFormat
		    // throws NullReferenceException.
		    var videoStreamConfig = pStill as IAMStreamConfig;
			// Set the new format
			hr = videoStreamConfig.SetFormat(media);
			ShowError(hr, "ConfigPin: videoStreamConfig.SetFormat(media);");
			DsError.ThrowExceptionForHR(hr);
		}

		/// <summary> 
		/// Configure the SampleGrabber by building a Video/RGB24 media type.
		/// </summary>
		private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
		{
			// Restricts the grabber to Video/RGB24 with a VideoInfo header, so the graph's Connect
			// must deliver RGB24; GrabImage relies on this for its Format24bppRgb bitmap. Callback
			// mode 1 sends frames to BufferCB as buffer pointers.
			int hr;
			AMMediaType media;

			// Set the media type to Video/RBG24
			media = new AMMediaType
			{
                majorType = MediaType.Video,
                subType = MediaSubType.RGB24,
                formatType = FormatType.VideoInfo
            };

            hr = sampGrabber.SetMediaType(media);
			DsError.ThrowExceptionForHR(hr);

			// The grabber has its own copy of the type, so the local one is freed.
			DsUtils.FreeAMMediaType(media);
			media = null;

			// Configure the samplegrabber callback
			hr = sampGrabber.SetCallback(this, 1);
			// Failure to register the callback throws and aborts SetupGraph.
			DsError.ThrowExceptionForHR(hr);
		}

		~DirectShowCameraDevice()
		{
			// Dispose does not suppress finalization, so CloseInterfaces can run twice; nulled
			// fields and the cleared list make the second pass release nothing.
			this.Dispose();
		}

		/// <summary> 
		/// This method will clean up all of the object that were instaciated during use.
		/// It is always safe to call this method. 
		/// </summary>
        private void CloseInterfaces()
        {
			// The listener leaves its loop after its current 500 ms wait.
			stopReceivingEvents = true;

            try
            {
                if (m_graphBuilder != null)
                {
                    // Stop the graph
                    IMediaControl mediaCtrl = m_graphBuilder as IMediaControl;
                    mediaCtrl.Stop();
                }
            }
            catch (Exception) { }

			

            if (m_graphBuilder != null)
            {
                Marshal.ReleaseComObject(m_graphBuilder); m_graphBuilder = null;
            }
            if (m_VidControl != null)
            {
                Marshal.ReleaseComObject(m_VidControl); m_VidControl = null;
            }
            if (m_pinStill != null)
            {
                Marshal.ReleaseComObject(this.m_pinStill); this.m_pinStill = null;
            }
            if (this.m_PinDev != null)
            {
                Marshal.ReleaseComObject(this.m_PinDev); this.m_PinDev = null;
            }
			// Frees the format blocks of the types that GetStreamCaps allocated in
			// BuildVideoParameters.
			foreach (AMMediaType m in this.mediaTypeList)
			{
				DsUtils.FreeAMMediaType(m);
			}
			this.mediaTypeList.Clear();
        }

		/// <summary> 
		/// Read the sample grabber configuration
		/// </summary>
		private void SaveSizeInfo(ISampleGrabber sampGrabber)
		{
			int hr;

			// Get the media type from the SampleGrabber
			AMMediaType media = new AMMediaType();
			hr = sampGrabber.GetConnectedMediaType(media);
			DsError.ThrowExceptionForHR(hr);

			if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
			{
			    throw new NotSupportedException("Unknown Grabber Media Format");
			}

			// Grab the size info
			
			VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));

			m_videoWidth = header.BmiHeader.Width;
			m_videoHeight = header.BmiHeader.Height;
			// For example, 640 × 480 with a BitCount of 24 gives 640 × 3 = 1920 bytes per row, and
			// Click then allocates 1920 × 480 = 921600 bytes.
			m_sampleGrabberStride = m_videoWidth * (header.BmiHeader.BitCount / 8);

			DsUtils.FreeAMMediaType(media);
			media = null;
		    
		}

		/// <summary>
		/// Configure a window for video preview.
		/// </summary>
		/// <param name="hControl">windowcontrol to configure..</param>
		private void ConfigVideoWindow(System.Windows.Forms.Control hControl)
		{
			int hr;
			var videoWindow = m_graphBuilder as IVideoWindow;
			hr = videoWindow.put_Owner(hControl.Handle);
			DsError.ThrowExceptionForHR(hr);

            hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren|WindowStyle.ClipSiblings);
			DsError.ThrowExceptionForHR(hr);

            hr = videoWindow.put_Visible(OABool.True);
			DsError.ThrowExceptionForHR(hr);

			Rectangle rc = hControl.ClientRectangle;
			// The client rectangle starts at 0,0, so Right and Bottom give its width and height.
			hr = videoWindow.SetWindowPosition(0, 0, rc.Right, rc.Bottom);
			DsError.ThrowExceptionForHR(hr);
		}

		/// <summary> 
		/// Get the media type for a still image
		/// </summary>
        private AMMediaType GetMediaType(IPin aPin, int mediaTypeNumber)
        {
			AMMediaType iMediaType = null;
            int hr;

			IAMStreamConfig tempStreamConfig = (IAMStreamConfig)aPin;

		    hr = tempStreamConfig.GetNumberOfCapabilities(out int iCount, out int iSize);					
		    ShowError(hr, "GetMediaType: hr = tempStreamConfig.GetNumberOfCapabilities(out iCount, out iSize);");
			DsError.ThrowExceptionForHR(hr);

			// For example, with 5 capabilities numbers 0 to 4 are valid and 5 returns null.
			if (mediaTypeNumber >= iCount)
			{
			    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.SevereWarning, this.GetType() + "GetMediaType, mediaTypeNumber to large, not a valid number");
			    return null;
			}

			IntPtr pss = Marshal.AllocCoTaskMem(iCount * iSize);
			DsError.ThrowExceptionForHR(hr);

			if (iSize == Marshal.SizeOf(typeof(VideoStreamConfigCaps)))
			{
				// Fills one capability structure in pss and returns the media type for that index.
				hr = tempStreamConfig.GetStreamCaps(mediaTypeNumber, out iMediaType, pss);
				ShowError(hr, "GetMediaType: hr = tempStreamConfig.GetStreamCaps(mediaTypeNumber, out aMediaType, pss);");
				DsError.ThrowExceptionForHR(hr);
			}
		    return iMediaType;
		}
		#endregion

		#region member functions
		/// <summary>
		/// Wait for the next sample and return the buffer it was copied into.
		/// </summary>
		private IntPtr Click()
		{
			// Reset before arming so that an earlier signal cannot satisfy this wait.
			m_PictureReady.Reset();

			// Math.Abs keeps the size positive for a negative stride.
			m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(m_sampleGrabberStride) * m_videoHeight);

			// Set the flag so the next sample received will be saved
			try
			{
				// Armed only after allocation, so BufferCB never copies into an unallocated
				// buffer.
				m_WantOne = true;

				// If we are using a video control, set the picture on the output pin to be sent.
				if (m_VidControl != null)
				{
					// On the preview-pin path the still is requested through an external trigger
					// on that pin.
					int hr = m_VidControl.SetMode(m_pinStill, VideoControlFlags.ExternalTriggerEnable);
					DsError.ThrowExceptionForHR(hr);
				}

				// Wait Flag to be reset (by the sample callback routine )
				if (!m_PictureReady.WaitOne(9000, false))
				{
					// Raised after 9000 ms without a frame; the catch below frees the buffer.
					throw new Exception("Timeout waiting to get picture");
				}
			}
			catch
			{
				// Cleared so that a late frame is not copied into the buffer being freed.
				m_WantOne = false;
				// If we had a buffer, free it
				try
				{
					Marshal.FreeCoTaskMem(m_ipBuffer);
					m_ipBuffer = IntPtr.Zero;
				}
				catch (Exception) { m_ipBuffer = IntPtr.Zero; }
				throw;
			}
			return m_ipBuffer;
		}

		public override void startStreaming()
		{
		    // Streaming only posts a warning and does nothing else.
		    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "Not implemented yet.");
		}

		public override void stopStreaming()
		{
		    // Stopping streaming only posts a warning and does nothing else.
		    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "Not implemented yet.");
		}

		#endregion
	    
		#region Imported Functions
		/// <summary>
		/// The kernel function copy memory has been wrapped, to join a 32bit pointer to a 24 or 32bit 
		/// bitmap. Used privately by the sample callback function
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);
		#endregion
	}

}
