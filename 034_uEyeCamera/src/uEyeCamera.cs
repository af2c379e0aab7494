/*
 * Wraps one uEye camera through the uEye .NET API: it lists attached cameras, opens the first free
 * one or a given one, and grabs single frames using a software trigger. Connect goes through
 * InitCamera and CreateCamera, which open the camera, allocate image memory, set the software
 * trigger and attach event listeners. Disconnect detaches the listeners and exits the camera.
 * GrabImage freezes one frame, waits on imageCaptureWait, then returns currentBitmap, downsampled
 * by subSampleFactor if set. The setters report every step through MessageHandler, and those that
 * change the image size replace the image memory afterwards; most driver status codes go through
 * CheckStatusError.
 */
using System;

//.Net general
using System.Drawing;
using System.Threading;

using uEye;
using uEye.Types;
using uEye.Defines;

using ElbeRen;

namespace uEyeCamera
{
public partial class uEyeCamera
{    
    #region class variables

	/// <summary>
	/// Starts unsignaled, and as an AutoResetEvent each signal releases a single WaitOne in
	/// GrabImage and then resets itself.
	/// </summary>
	private AutoResetEvent imageCaptureWait = new AutoResetEvent(false);

	/// <summary>
	/// Integer divisor applied to the width and height of each grabbed frame; 1, or any value below
	/// 2, leaves frames at full size.
	/// </summary>
	private int subSampleFactor = 1;

    /// <summary>
    /// Null until CreateCamera runs; Disconnect exits it but does not clear it, so later checks
    /// rely on IsOpened.
    /// </summary>
    private uEye.Camera cam;
	/// <summary>
	/// Frame that GrabImage returns once imageCaptureWait is signaled; it is read, not produced, by
	/// the shown grab code.
	/// </summary>
	private System.Drawing.Bitmap currentBitmap;
	/// <summary>
	/// Set while GrabImage is in progress, and used only to report a second grab that overlaps the
	/// first.
	/// </summary>
	private bool grabbingImage;
    
    #endregion
    
    #region properties

    /// <summary>
    /// True only when a camera object exists and the driver reports it open; it stays false before
    /// Connect and after Disconnect.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            return (cam != null) && cam.IsOpened;
        }
    }
    #endregion
    
    #region public methods
    /// <summary>
	/// Shows information about all attached uEye cameras.
	/// </summary>
	public static void ShowAttachedCameras()
	{
		// Filled by the driver; a null or empty array is reported as no cameras found.
		CameraInformation[] cameraList;
		uEye.Info.Camera.GetCameraList(out cameraList);

		if ((cameraList != null) && (cameraList.Length > 0))
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Found " + cameraList.Length + " uEye cameras.");
			ListAllCameras(cameraList);
		}
		else
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "Found no uEye cameras.");
		}
	}

    #endregion
    
    #region private methods
        #region Connect and Disconnect
    /// <summary>
    /// Opens the first camera in the driver list whose InUse flag is false; with two cameras where
    /// the first is in use, index 1 is chosen.
    /// </summary>
    private void InitCamera()
	{
		CameraInformation[] camList;

		uEye.Info.Camera.GetCameraList(out camList);

		if ((camList != null) && (camList.Length > 0))
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Found " + camList.Length + " uEye cameras.");
			ListAllCameras(camList);

			// Returns -1 when every listed camera is in use, which leads to the error branch.
			int index = GetFirstFreeCameraIndex(camList);
			if (index >= 0)
			{
				//connect to camera
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Connecting to: " + CameraInformationToString(camList[index]));
				CameraInformation camInfo = camList[index];
				CreateCamera(camInfo);
			}
			else
			{
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "All uEye cameras are in use.");
			}
		}
		else
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "Found no uEye cameras.");
		}
	}
    
    /// <summary>
    /// Refuses a camera the caller's CameraInformation marks as in use; otherwise it opens it
    /// directly without listing the other cameras.
    /// </summary>
    private void InitCamera(uEye.Types.CameraInformation aCameraInformation)
    {
		if (aCameraInformation.InUse)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "uEye camera is in use.");
			return;
		}

		CreateCamera(aCameraInformation);
    }
	
	/// <summary>
	/// Opens the camera by its CameraID, allocates and activates its first image memory, switches
	/// it to software trigger, logs its settings and attaches all event listeners.
	/// </summary>
	private void CreateCamera(uEye.Types.CameraInformation camInfo)
	{
		Status status;

		// The Ipo setting is switched on only when the driver reports it as supported.
		if (uEye.Configuration.Ipo.Supported)
		{
			uEye.Configuration.Ipo.Enabled = true;
		}
		
		//select camera with the same ID as camList[index].CameraID
		cam = new uEye.Camera(Convert.ToInt32(camInfo.CameraID));
		
		//allocare and activate memory. PRIMARY_MEMORY
		int s32MemId;
		// The true argument makes this allocation the active image memory as well, so frames have
		// somewhere to land before any grab.
		status = cam.Memory.Allocate(out s32MemId, true);
		CheckStatusError(status, "CreateCamera().cam.Memory.Allocate();");

		if (cam.IsOpened)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Camera is connected and opened.");

			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Setting trigger mode to: " + TriggerMode.Software);
			// Software trigger means no frame is captured until GrabImage calls Freeze, so each
			// grab yields exactly one new image.
			cam.Trigger.Set(TriggerMode.Software);

			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Camera settings:");
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, Environment.NewLine + CameraSettingsToString(cam));
		}
		else
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "There was a problem connecting to the camera.");
			if (cam != null)
				cam.Exit();
		}

		// Listeners are attached after the open check whatever its result, so handlers are in
		// place for every created camera object.
		EventsAttachAllListeners();
		
		SensorInfo sensorInfo;
		cam.Information.GetSensorInfo(out sensorInfo);
	}
 
	/// <summary>
	/// Connects to the first free camera; results and failures are reported only through
	/// MessageHandler, not returned.
	/// </summary>
	public void Connect()
	{
		InitCamera();
	}

   public void Connect(uEye.Types.CameraInformation aCameraInformation)
   {
        InitCamera(aCameraInformation);
   }
	
	/// <summary>
	/// Listeners are detached before Exit, and the 500 ms sleep between the two blocks the caller
	/// for that long on every disconnect.
	/// </summary>
	public void Disconnect()
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Disconnecting camera.");

		if (cam != null)
		{
			EventsDetachAllListeners();
			Thread.Sleep(500);
			
			cam.Exit();
		}
	}
	
		#endregion
		#region Camera Settings

	/// <summary>
	/// Captures one frame synchronously and returns it, or null on a freeze error, a timeout or a
	/// missing bitmap. The caller receives the bitmap itself when no downsampling applies, or a new
	/// resized copy.
	/// </summary>
	public System.Drawing.Bitmap GrabImage()
	{
		// An overlapping grab is only reported; this call still goes on to trigger its own frame.
		if (grabbingImage)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "GrabImage().grabbingImage == true. Double grab!");
		}
		grabbingImage = true;

		UInt32 uiTimeout = 10000;
		// The uEye API counts the Freeze wait in 10 ms units, so 10000 / 10 = 1000 units gives the
		// same ten seconds as the WaitOne timeout below.
		Status status = cam.Acquisition.Freeze((Int32)(uiTimeout / 10));
		bool freezeSucceeded = CheckStatusError(status, "GrabImage().cam.Acquisition.Freeze(s32Wait);");
		
		// CheckStatusError returns true on success, so this branch is the failure path.
		if (!freezeSucceeded)
		{
			grabbingImage = false;
			return null;
		}

		// Blocks the calling thread for up to 10000 ms until imageCaptureWait is signaled; false
		// means no signal came in that time.
		bool frameArrived = imageCaptureWait.WaitOne((int)uiTimeout);
		if (!frameArrived)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "GrabImage().imageCaptureWait timeout: " + uiTimeout + "ms.");
			grabbingImage = false;
			return null;
		}

		// The signal alone is not enough; a null bitmap at this point is treated as a failed grab.
		if (currentBitmap == null)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "GrabImage().currentBitmap == null.");
			grabbingImage = false;
			return null;
		}
		grabbingImage = false;

		System.Drawing.Bitmap grabbedBitmap = currentBitmap;
		// Integer division truncates: a 1280 x 1024 frame with factor 2 becomes 640 x 512, and
		// with factor 3 becomes 426 x 341.
		if (subSampleFactor > 1)
		{
			//got a new frame. downSample the image.
			int newWidth = grabbedBitmap.Width / subSampleFactor;
			int newHeight = grabbedBitmap.Height / subSampleFactor;
			System.Drawing.Bitmap resizedBitmap = ResizeImage(grabbedBitmap, newWidth, newHeight);
			// The full-size source is disposed once it has been resized, so only the new bitmap
			// reaches the caller.
			grabbedBitmap.Dispose();
			grabbedBitmap = null;
			return resizedBitmap;
		}
		else
		{
				return grabbedBitmap;	
		}
	}

	/// <summary>
	/// Sets exposure in milliseconds and returns true only if the driver accepted it; the resulting
	/// exposure is logged in both outcomes.
	/// </summary>
	public bool SetExposureTimeMs(double aExposureTimeMs)
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetExposureTimeMs: " + aExposureTimeMs + " started.");

		if ((cam != null) && cam.IsOpened)
		{
			uEye.Types.Range<double> tempRange;
			Status status = cam.Timing.Exposure.GetRange(out tempRange);
			double inc = 0;
			bool success = CheckStatusError(status, "SetExposureTimeMs().cam.Timing.Exposure.GetRange(out tempRange);");
			if (success)
			{
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Exposure range [ms]: " +
				                                     "Min: " + Math.Round(tempRange.Minimum, 4) + 
				                                     " Max: " + Math.Round(tempRange.Maximum, 4) +
				                                     " Inc: " + Math.Round(tempRange.Increment, 4));
				// Only a successful range query provides the step size; otherwise inc stays 0 and
				// the requested value is sent unchanged.
				inc = tempRange.Increment;
			}
			else
			{
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "SetExposureTimeMs: error getting exposure range.");
			}
			// Adds half the exposure step to the request: with Increment 0.02 a request of 10 ms
			// is sent as 10.01 ms.
			status = cam.Timing.Exposure.Set(aExposureTimeMs + (inc * 0.5));
			success = CheckStatusError(status, "SetExposureTimeMs.cam.Timing.Exposure.Set(aExposureTimeMs+ inc*0.5f);");

			if (success)
			{
				ShowExposureTime();
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetExposureTimeMs: " + aExposureTimeMs + " finished.");
				return true;
			}
		}

		// Reached when there is no open camera or Set failed, so the exposure that is actually in
		// effect is logged next to the failure.
		ShowExposureTime();
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "SetExposureTimeMs: " + aExposureTimeMs + " failed.");
		return false;
	}

	/// <summary>
	/// Returns null unless both the current exposure and its range were read successfully; the
	/// values are in milliseconds.
	/// </summary>
	public DeviceParameterDoubleRange GetExposureParameter()
	{
		DeviceParameterDoubleRange exposureParam = null;
		if ((cam != null) && cam.IsOpened)
		{
			double tempVal;
			Status status = cam.Timing.Exposure.Get(out tempVal);
			bool success = CheckStatusError(status, "GetExposureParameter.aCamera.Timing.Exposure.Get(out tempVal);");

			uEye.Types.Range<double> tempRange;
			status = cam.Timing.Exposure.GetRange(out tempRange);
			bool rangeSuccess = CheckStatusError(status, "GetExposureParameter.cam.Timing.Exposure.GetRange(out tempRange);");

			if (success)
			{
				if (rangeSuccess)
				{
					exposureParam = new DeviceParameterDoubleRange("Exposure");
					exposureParam.Units = "ms";
					exposureParam.Value = tempVal;
					exposureParam.Min = tempRange.Minimum;
					exposureParam.Max = tempRange.Maximum;
					exposureParam.Increment = tempRange.Increment;
				}
			}
		}
		return exposureParam;
	}

	/// <summary>
	/// Passes the gain straight to the driver's scaled master gain without checking its range; the
	/// driver status decides the result.
	/// </summary>
	public bool SetMasterGain(int aMasterGain)
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetMasterGain: " + aMasterGain + " started.");
		
		if ((cam != null) && cam.IsOpened)
		{
			Status status = cam.Gain.Hardware.Scaled.SetMaster(aMasterGain);
			bool success = CheckStatusError(status, "SetMasterGain.cam.Gain.Hardware.Scaled.SetMaster(aMasterGain);");
			
			if (success)
			{
				ShowMasterGain();
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetMasterGain: " + aMasterGain + " finished.");
				return true;
			}
		}
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "SetMasterGain: " + aMasterGain + " failed.");
		return false;
	}

	/// <summary>
	/// Sets the pixel clock in MHz as given; the value the driver then reports is logged on
	/// success.
	/// </summary>
	public bool SetPixelClock(int aPixelClockMHz)
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetPixelClock: " + aPixelClockMHz + " started.");
		
		if ((cam != null) && cam.IsOpened)
		{
			Status status = cam.Timing.PixelClock.Set(aPixelClockMHz);
			bool success = CheckStatusError(status, "SetPixelClock.cam.Timing.PixelClock.Set(aPixelClockMHz);");
			
			if (success)
			{
				ShowPixelClock();
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetPixelClock: " + aPixelClockMHz + " finished.");
				return true;
			}
		}
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "SetPixelClock: " + aPixelClockMHz + " failed.");
		return false;
	}
	
	/// <summary>
	/// Applies the sensor scaler factor and mode and then replaces the image memory, because the
	/// scaled image size no longer fits the old buffer.
	/// </summary>
	public bool SetSensorScaler(double aSensorScale, SensorScalerMode aMode)
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetSensorScale: " + aSensorScale + " mode: " + aMode + " started.");
		
		if ((cam != null) && cam.IsOpened)
		{
			Status status = cam.Size.SensorScaler.Set(aMode, aSensorScale);
			bool success = CheckStatusError(status, "SetSensorScale.cam.Size.SensorScaler.Set(aMode, aSensorScale);");
			
			if (success)
			{
				int s32MemId;
				// The active memory ID is read first so the buffer being freed is the one
				// currently receiving frames.
				status = cam.Memory.GetActive(out s32MemId);
				CheckStatusError(status, "SetSensorScaler().cam.Memory.GetActive(out s32MemId);");
			
				status = cam.Memory.Free(s32MemId);
				CheckStatusError(status, "SetSensorScaler().cam.Memory.Free(s32MemId);");
			
				// Allocates the replacement memory; its status is logged but does not change the
				// return value.
				status = cam.Memory.Allocate();
						CheckStatusError(status, "SetSensorScaler().cam.Memory.Allocate();");

				
				int tempWidth;
				int tempHeight;
				status = cam.Memory.GetSize(s32MemId, out tempWidth, out tempHeight);
				if (CheckStatusError(status, "cam.Memory.GetSize(s32MemId, out tempWidth, out tempHeight);"))
				{
					// Shows how GrabImage will shrink frames: with a 1280 x 1024 buffer and
					// subSampleFactor 2 it reports 640 x 512.
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Memory image size: [" + tempWidth + "x" + tempHeight + "] with subSampling: " + subSampleFactor + 
					                                     " returned image size is: [" + (tempWidth / subSampleFactor) + "x" + (tempHeight / subSampleFactor) + "] ");
				}

				ShowSensorScaler();
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "SetSensorScale: " + aSensorScale + " mode: " + aMode + " finished.");
				// True depends only on the scaler Set call; memory errors after it are logged but
				// still return true.
				return true;
			}
		}
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "SetSensorScale: " + aSensorScale + " mode: " + aMode + " failed.");
		return false;
	}

	/// <summary>
	/// Range, increment and units are fixed at 0 to 100 in steps of 1 percent; only Value comes
	/// from the camera, and null is returned if that read fails.
	/// </summary>
	public DeviceParameterDoubleRange GetMasterGainParameter()
	{
		DeviceParameterDoubleRange gainParam = null;
		if ((cam != null) && cam.IsOpened)
		{
			int tempVal;
			Status status = cam.Gain.Hardware.Scaled.GetMaster(out tempVal);
			bool success = CheckStatusError(status, "Status status = cam.Gain.Hardware.Scaled.GetMaster(out tempVal);");

			if (success)
			{
				gainParam = new DeviceParameterDoubleRange("MasterGain");
				gainParam.Units = "%";
				gainParam.Value = tempVal;
				gainParam.Min = 0;
				gainParam.Max = 100;
				gainParam.Increment = 1;
			}
		}
		return gainParam;
	}

	#endregion

	/// <summary>
	/// Logs the current exposure rounded to two decimals, or "not implemented" when the driver read
	/// fails.
	/// </summary>
	private void ShowExposureTime()
	{
		if ((cam != null) && cam.IsOpened)
		{
			double tempVal;
			Status status = cam.Timing.Exposure.Get(out tempVal);
			bool success = CheckStatusError(status, "ShowExposureTime.aCamera.Timing.Exposure.Get(out tempVal);");
			
			// Math.Round with 2 decimals turns 10.0123 into "10.01ms".
			string str = (success ? Math.Round(tempVal, 2).ToString() + "ms" : "not implemented");
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Timing.Exposure: " + str);
		}
	}

	private void ShowMasterGain()
	{
		if ((cam != null) && cam.IsOpened)
		{
			int tempVal;
			Status status = cam.Gain.Hardware.Scaled.GetMaster(out tempVal);
			bool success = CheckStatusError(status, "ShowMasterGain.cam.Gain.Hardware.Scaled.GetMaster(out tempVal);");
			
			string str = (success ? tempVal.ToString() : "not implemented");
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Gain.Hardware.Scaled.GetMaster: " + str);
		}
	}
	
	private void ShowPixelClock()
	{
		if ((cam != null) && cam.IsOpened)
		{
			int tempVal;
			Status status = cam.Timing.PixelClock.Get(out tempVal);
			bool success = CheckStatusError(status, "ShowPixelClock.cam.Timing.PixelClock.Get(out tempVal);");
			
			string str = (success ? tempVal + "MHz" : "not implemented");
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Timing.PixelClock.Get: " + str);
		}
	}
	
	/// <summary>
	/// Logs the scaler mode, current factor, factor range and step count in one message.
	/// </summary>
	private void ShowSensorScaler()
	{
		if ((cam != null) && cam.IsOpened)
		{
			SensorScalerInformation info;
			Status status = cam.Size.SensorScaler.GetInfo(out info);
			bool success = CheckStatusError(status, "CameraSettingsToString(Camera aCamera).aCamera.Size.SensorScaler.GetInfo(out scaleInfo);");
			
			string str = (success ? "Mode: " + info.CurrentMode + " Factor: " + info.FactorCurrent + 
				" min: " + info.FactorRange.Minimum + " max: " + info.FactorRange.Maximum + 
				" inc: " + info.FactorRange.Increment + " num steps: " + info.NumberOfSteps : "not implemented");
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Size.SensorScaler.GetInfo: " + str);
		}
	}

	/// <summary>
	/// Logs the automatic brightness status fields; it is not called by any of the setters in this
	/// class.
	/// </summary>
	private void ShowAutoExposure()
	{
		if ((cam != null) && cam.IsOpened)
		{
			uEye.Types.AutoFeature.Information info;
			Status status = cam.AutoFeatures.GetInfo(out info);
			bool success = CheckStatusError(status, "ShowAutoExposure.cam.AutoFeatures.GetInfo(out tempInfo);");
			
			string str = (success ? "BrightStatus.Value: " + info.BrightStatus.Value + " BrightStatus.Controller: " + info.BrightStatus.Controller + 
				              " BrightStatus.CtrlStatus: " + info.BrightStatus.CtrlStatus + " BrightStatus.Error: " + info.BrightStatus.Error 
			              : "not implemented");
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "AutoFeatures.GetInfo: " + str);
		}
	}


	/// <summary>
	/// Stores the factor without checking it; only GrabImage and the size log messages read it.
	/// </summary>
	public void SetDownSampling(int aSubSampleFactor)
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Setting subSampleFactor to: " + aSubSampleFactor + ".");
		subSampleFactor = aSubSampleFactor;
	}

	/// <summary>
	/// Switches binning and replaces the image memory after a successful change. Disabling binning
	/// skips the IsSupported check that other modes must pass.
	/// </summary>
	public bool ChangeResolutionByBinning(BinningMode aBinningMode)
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "ChangeResolutionByBinning: BiningMode: " + aBinningMode + " started.");
		
		if ((cam != null) && cam.IsOpened)
		{
			if (aBinningMode == BinningMode.Disable)
			{
				Status status = cam.Size.Binning.Set(aBinningMode);
				string msg = "ChangeResolutionByBinning.cam.Size.Binning.Set(" + aBinningMode + ");";
				bool success = CheckStatusError(status, msg);
				
				if (success)
				{
					int s32MemId;
					// Reading the active ID before freeing makes the new allocation replace the
					// buffer sized for the old binning.
					status = cam.Memory.GetActive(out s32MemId);
					CheckStatusError(status, "ChangeResolutionByBinning().cam.Memory.GetActive(out s32MemId);");
					
					status = cam.Memory.Free(s32MemId);
					CheckStatusError(status, "ChangeResolutionByBinning().cam.Memory.Free(s32MemId);");
					
					status = cam.Memory.Allocate();
					CheckStatusError(status, "ChangeResolutionByBinning().cam.Memory.Allocate();");
					
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "ChangeResolutionByBinning: BiningMode: " + aBinningMode + " finished.");

					return true;
				}
			}
			else
			{
				//PIXEL binning. 
				if (cam.Size.Binning.IsSupported(aBinningMode))
				{
					Status status = cam.Size.Binning.Set(aBinningMode);
					string msg = "ChangeResolutionByBinning.cam.Size.Binning.Set(" + aBinningMode + ");";
					bool success = CheckStatusError(status, msg);
					
					if (success)
					{
						int s32MemId;
						status = cam.Memory.GetActive(out s32MemId);
						CheckStatusError(status, "ChangeResolutionByBinning().cam.Memory.GetActive(out s32MemId);");

						status = cam.Memory.Free(s32MemId);
						CheckStatusError(status, "ChangeResolutionByBinning().cam.Memory.Free(s32MemId);");
						
						status = cam.Memory.Allocate();
						CheckStatusError(status, "ChangeResolutionByBinning().cam.Memory.Allocate();");
						
						int tempWidth;
						int tempHeight;
						status = cam.Memory.GetSize(s32MemId, out tempWidth, out tempHeight);
						if (CheckStatusError(status, "cam.Memory.GetSize(s32MemId, out tempWidth, out tempHeight);"))
						{
							MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Memory image size: [" + tempWidth + "x" + tempHeight + "] with subSampling: " + subSampleFactor + 
							                                     " returned image size is: [" + (tempWidth / subSampleFactor) + "x" + (tempHeight / subSampleFactor) + "] ");
						}
						
						
						MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "ChangeResolutionByBinning: BiningMode: " + aBinningMode + " finished.");
						return true;
					}
				}
				else
				{
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "ChangeResolutionByBinning: BiningMode: " + aBinningMode + " not supported.");
				}
			}
		}
		
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "ChangeResolutionByBinning: BiningMode: " + aBinningMode + " failed.");
		return false;
	}

	/// <summary>
	/// Loads camera parameters from a file, replaces the image memory and then restores software
	/// trigger and DIB display mode. The return value reflects only the parameter load.
	/// </summary>
	public bool LoadSettings(string aSettingsFileName)
	{
		bool success = false;
		// A null camera or a null or empty name skips loading but still reaches the trigger reset
		// below when a camera exists.
		if ((cam != null) && !string.IsNullOrEmpty(aSettingsFileName))
		{
			if (System.IO.File.Exists(aSettingsFileName))
			{
				Status status = cam.Parameter.Load(aSettingsFileName);
				success = CheckStatusError(status, "uEyeCamera.LoadSettings(" + aSettingsFileName + ").cam.Parameter.Load(" + aSettingsFileName + ");");

				int s32MemId;
				// Memory is replaced even when the load failed, because the file may have
				// partially changed the image size.
				status = cam.Memory.GetActive(out s32MemId);
				CheckStatusError(status, "uEyeCamera.LoadSettings().cam.Memory.GetActive(out s32MemId);");

				status = cam.Memory.Free(s32MemId);
				CheckStatusError(status, "uEyeCamera.LoadSettings().cam.Memory.Free(s32MemId);");

				status = cam.Memory.Allocate();
				CheckStatusError(status, "uEyeCamera.LoadSettings().cam.Memory.Allocate();");

				if (success)
				{
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "uEyeCamera.LoadSettings(" + aSettingsFileName + "): settings loaded.");
				}
				else
				{
					MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._CRITICAL, "uEyeCamera.LoadSettings(" + aSettingsFileName + "): error loading settings.");
				}
			}
			else
			{
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._CRITICAL, "uEyeCamera.LoadSettings(" + aSettingsFileName + "): file does not exist.");
			}
		}
		else
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._CRITICAL, "uEyeCamera.LoadSettings: " + 
			                                     (string.IsNullOrEmpty(aSettingsFileName) ? "aSettingsFileName = null or empty" : aSettingsFileName) + " " + 
			                                     (cam == null ? "cam == null" : "cam"));
		}

		// Runs on every path where a camera exists, so a settings file that chose another trigger
		// mode cannot stop GrabImage from triggering frames.
		if (cam != null)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Setting trigger mode to: " + TriggerMode.Software);
			cam.Trigger.Set(TriggerMode.Software);

			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Setting display mode to: " + DisplayMode.DiB);
			cam.Display.Mode.Set(DisplayMode.DiB);
		}

		return success;
	}

	/// <summary>
	/// Check status code if error occured.
	/// If so, shows a detailed error message.
	/// </summary>
	/// <param name="status">status code to test</param>
	/// <param name="aMessage">custom error message</param>
	private bool CheckStatusError(Status status, string aMessage)
	{
		if (status != Status.SUCCESS)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "StatusError: " + aMessage);
			// Starting values for the out parameters; GetLastError overwrites them with the
			// driver's last error code and text.
			Status tempStatus = Status.SUCCESS;
			string tempMsg = null;
			cam.Information.GetLastError(out tempStatus, out tempMsg);
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._ERROR, "Status: " + tempStatus + " Message: " + tempMsg);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Subscribes this object to every camera event listed below; a second call would add duplicate
	/// subscriptions, so it should run once per camera object.
	/// </summary>
	private void EventsAttachAllListeners()
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Attaching event listeners to uEye camera.");

		if (cam != null)
		{
			cam.EventAutoBrightnessFinished += new EventHandler(cam_EventAutoBrightnessFinished);
			cam.EventAutoFocusFinished += new EventHandler(cam_EventAutoFocusFinished);
			cam.EventCameraMemory += new EventHandler(cam_EventCameraMemory);
			cam.EventCaptureStatus += new EventHandler(cam_EventCaptureStatus);
			cam.EventConectionSpeedChanged += new EventHandler(cam_EventConectionSpeedChanged);
			cam.EventDeviceReconnect += new EventHandler(cam_EventDeviceReconnect);
			cam.EventDeviceRemove += new EventHandler(cam_EventDeviceRemove);
			cam.EventExtTrigger += new EventHandler(cam_EventExtTrigger);
			cam.EventFirstPacket += new EventHandler(cam_EventFirstPacket);
			cam.EventFrame += new EventHandler(cam_EventFrame);
			cam.EventMemoryModeFinished += new EventHandler(cam_EventMemoryModeFinished);
			cam.EventSequence += new EventHandler(cam_EventSequence);
			cam.EventSteal += new EventHandler(cam_EventSteal);
			cam.EventWhitebalanceFinished += new EventHandler(cam_EventWhitebalanceFinished);
		}
		else
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._CRITICAL, "uEye camera: cam == null.");
		}
	}

	/// <summary>
	/// Removes the same handlers; a new delegate built from the same instance method compares
	/// equal, so the -= removes the subscription made by +=.
	/// </summary>
	private void EventsDetachAllListeners()
	{
		MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "Detaching event listeners from uEye camera.");

		if (cam != null)
		{
			cam.EventAutoBrightnessFinished -= new EventHandler(cam_EventAutoBrightnessFinished);
			cam.EventAutoFocusFinished -= new EventHandler(cam_EventAutoFocusFinished);
			cam.EventCameraMemory -= new EventHandler(cam_EventCameraMemory);
			cam.EventCaptureStatus -= new EventHandler(cam_EventCaptureStatus);
			cam.EventConectionSpeedChanged -= new EventHandler(cam_EventConectionSpeedChanged);
			cam.EventDeviceReconnect -= new EventHandler(cam_EventDeviceReconnect);
			cam.EventDeviceRemove -= new EventHandler(cam_EventDeviceRemove);
			cam.EventExtTrigger -= new EventHandler(cam_EventExtTrigger);
			cam.EventFirstPacket -= new EventHandler(cam_EventFirstPacket);
			cam.EventFrame -= new EventHandler(cam_EventFrame);
			cam.EventMemoryModeFinished -= new EventHandler(cam_EventMemoryModeFinished);
			cam.EventSequence -= new EventHandler(cam_EventSequence);
			cam.EventSteal -= new EventHandler(cam_EventSteal);
			cam.EventWhitebalanceFinished -= new EventHandler(cam_EventWhitebalanceFinished);
		}
		else
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._CRITICAL, "uEye camera: cam == null.");
		}
	}

		/// <summary>
		/// The handlers below only log the event at debug level, except the capture status handler,
		/// which also reads the status; three of them do nothing.
		/// </summary>
		private void cam_EventWhitebalanceFinished(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventWhitebalanceFinished: " + e);
		}

		private void cam_EventSteal(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventSteal: " + e);
		}

		private void cam_EventSequence(object sender, EventArgs e)
		{
		}

		private void cam_EventMemoryModeFinished(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventMemoryModeFinished: " + e);
		}

		private void cam_EventFirstPacket(object sender, EventArgs e)
		{
		}

		private void cam_EventExtTrigger(object sender, EventArgs e)
		{
		}

		private void cam_EventDeviceRemove(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventDeviceRemove: " + e);
		}

		private void cam_EventDeviceReconnect(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventDeviceReconnect: " + e);
		}

		private void cam_EventConectionSpeedChanged(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventConectionSpeedChanged: " + e);
		}

		/// <summary>
		/// Queries the driver for the capture status counters when the event fires and logs them as
		/// one line.
		/// </summary>
		private void cam_EventCaptureStatus(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventCaptureStatus: " + e);
			if (cam != null)
			{
				CaptureStatus captStat;
				cam.Information.GetCaptureStatus(out captStat);
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "CaptureStatus: " + CaptureStatusToString(captStat));
			}
		}

		private void cam_EventAutoFocusFinished(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventAutoFocusFinished: " + e);
		}

		private void cam_EventCameraMemory(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventCameraMemory: " + e);
		}

		private void cam_EventAutoBrightnessFinished(object sender, EventArgs e)
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._DEBUG, "cam_EventAutoBrightnessFinished: " + e);
		}
    
		/// <summary>
		/// Logs one line for each camera with its index in the driver list, the same index
		/// InitCamera uses.
		/// </summary>
		private static void ListAllCameras(CameraInformation[] cameraList)
		{
			for (int i = 0; i < cameraList.Length; i++)
			{
				var camInfo = cameraList[i];
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes._NOTICE, "uEye[" + i + "]: " + CameraInformationToString(camInfo) + Environment.NewLine);
			}
		}

		/// <summary>
		/// Linear scan that returns the lowest index whose InUse is false; an empty list returns
		/// -1.
		/// </summary>
		private static int GetFirstFreeCameraIndex(CameraInformation[] aCameraList)
		{
			for (int i = 0; i < aCameraList.Length; i++)
			{
				if (!aCameraList[i].InUse)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Passes the current camera, which may be null before Connect, to the overload that takes
		/// a camera.
		/// </summary>
		public string CameraSettingsToString() { return CameraSettingsToString(cam); }
		/// <summary>
		/// Builds a single-line description from the identity and status fields of the driver's
		/// camera entry.
		/// </summary>
		private static string CameraInformationToString(CameraInformation aCameraInformation)
		{
			string tempStr = "";
			tempStr += "CameraID: " + aCameraInformation.CameraID;
			tempStr += " DeviceID: " + aCameraInformation.DeviceID;
			tempStr += " InUse: " + aCameraInformation.InUse;
			tempStr += " Model: " + aCameraInformation.Model;
			tempStr += " SensorID: " + aCameraInformation.SensorID;
			tempStr += " SerialNumber: " + aCameraInformation.SerialNumber;
			tempStr += " Status: " + aCameraInformation.Status;
			return tempStr;
		}
		/// <summary>
		/// Joins the capture error counters into one line for the debug log.
		/// </summary>
		private static string CaptureStatusToString(CaptureStatus aCaptureStatus)
		{
			string tempStr = "";

			tempStr += "Api.ConversionFailed: " + aCaptureStatus.Api.ConversionFailed;
			tempStr += " Api.ImageLocked: " + aCaptureStatus.Api.ImageLocked;
			tempStr += " Api.NoDestMem: " + aCaptureStatus.Api.NoDestMem;
			tempStr += " DevTimeout: " + aCaptureStatus.DevTimeout;
			tempStr += " Driver.DeviceNotReady: " + aCaptureStatus.Driver.DeviceNotReady;
			tempStr += " Driver.OutOfBuffer: " + aCaptureStatus.Driver.OutOfBuffer;
			tempStr += " Eth.BufferOverrun: " + aCaptureStatus.Eth.BufferOverrun;
			tempStr += " Eth.MissedImages: " + aCaptureStatus.Eth.MissedImages;
			tempStr += " Eth.MissedImages: " + aCaptureStatus.Eth.MissedImages;
			tempStr += " Total: " + aCaptureStatus.Total;
			tempStr += " Usb.TransferFailed: " + aCaptureStatus.Usb.TransferFailed;

			return tempStr;
		}



		/// <summary>
		/// Builds a name from model, camera ID, device ID and serial number. For example, Model
		/// "ABC\0\0", CameraID 1, DeviceID 3 and serial "123" give "uEye_ABC_1_3_123".
		/// </summary>
		public static string GetUniqueCameraName(CameraInformation aCamInfo)
		{
			// Trim() does not treat the NUL character as whitespace, so the second Trim strips the
			// NUL padding that can follow the text.
			char[] trimmer = new char[]{'\0'};
			return ("uEye_" + aCamInfo.Model.Trim().Trim(trimmer) + "_" + 
			        aCamInfo.CameraID + "_" + aCamInfo.DeviceID + "_" +
			        aCamInfo.SerialNumber.Trim().Trim(trimmer));
		}

		/// <summary>
		/// Resize the image to the specified width and height.
		/// from: http://stackoverflow.com/questions/87753/resizing-an-image-without-losing-any-quality/1922616#1922616 
		/// </summary>
		/// <param name="image">The image to resize.</param>
		/// <param name="aNewWidth"></param>
		/// <param name="aNewHeight"></param>
		/// <returns>The resized image.</returns>
		private static Bitmap ResizeImage(Bitmap image, int aNewWidth, int aNewHeight)
		{
			int newWidth = aNewWidth;
			int newHeight = aNewHeight;

			// The output is always 24-bit RGB, whatever the pixel format of the source.
			Bitmap destBitmap = new Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// The using block disposes the Graphics object once drawing is done; the destination
			// bitmap stays alive and is returned.
			using (Graphics graphics = Graphics.FromImage(destBitmap))
			{
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				// Bicubic interpolation blends neighbouring pixels when shrinking, instead of
				// dropping rows and columns.
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.DrawImage(image, 0, 0, destBitmap.Width, destBitmap.Height);
			}
			return destBitmap;
		}

	#endregion
}
}
