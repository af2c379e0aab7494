/*
 * Turns a camera frame event into a bitmap for the class's grab logic, and renders a camera's
 * current settings as text. cam_EventFrame assigns currentBitmap before setting imageCaptureWait,
 * so a waiting grab reads the field only after it is written; the field is null when either camera
 * call fails. CameraSettingsToString is static and queries each setting separately, so one failed
 * query does not stop the others.
 */
using System;
using System.Text;

using uEye.Types;
using uEye.Defines;

using ElbeRen;

namespace uEyeCamera
{
public partial class uEyeCamera
{
	/// <summary>
	/// A frame is in the active image memory: it is copied into currentBitmap and the grab
	/// waiting in GrabImage is released.
	/// </summary>
	private void cam_EventFrame(object sender, EventArgs e)
	{
		uEye.Camera camera = sender as uEye.Camera;
		if (camera == null)
		{
			return;
		}

		int s32MemId;
		Status status = camera.Memory.GetActive(out s32MemId);
		if (CheckStatusError(status, "cam_EventFrame().cam.Memory.GetActive(out s32MemId);"))
		{
			System.Drawing.Bitmap bitmap;
			status = camera.Memory.CopyToBitmap(s32MemId, out bitmap);
			// A failed copy clears currentBitmap rather than leaving the previous frame for the
			// waiter to pick up.
			currentBitmap = CheckStatusError(status, "cam_EventFrame().cam.Memory.CopyToBitmap(s32MemId, out bitmap);") ? bitmap : null;
		}
		else
		{
			currentBitmap = null;
		}

		// Every path past the sender check reaches this line, so a failed read still releases the
		// waiter, which then sees a null bitmap.
		imageCaptureWait.Set();
	}

	/// <summary>
	/// One line per camera setting: exposure, master gain, pixel clock, sensor scaler and auto
	/// brightness; a setting the camera can not report shows "not implemented".
	/// </summary>
	public static string CameraSettingsToString(uEye.Camera aCamera)
	{
		// A null camera and a closed camera both get one fixed line instead of any queries.
		if ((aCamera == null) || !aCamera.IsOpened)
		{
			return "Camera is not opened.";
		}

		StringBuilder sb = new StringBuilder();

		double exposure;
		Status status = aCamera.Timing.Exposure.Get(out exposure);
		// Exposure is rounded to two decimals, e.g. 33.3333 is shown as 33.33ms.
		sb.AppendLine("Timing.Exposure: " + (status == Status.SUCCESS ? Math.Round(exposure, 2) + "ms" : "not implemented"));

		int gain;
		status = aCamera.Gain.Hardware.Scaled.GetMaster(out gain);
		sb.AppendLine("Gain.Hardware.Scaled.GetMaster: " + (status == Status.SUCCESS ? gain.ToString() : "not implemented"));

		int pixelClock;
		status = aCamera.Timing.PixelClock.Get(out pixelClock);
		sb.AppendLine("Timing.PixelClock.Get: " + (status == Status.SUCCESS ? pixelClock + "MHz" : "not implemented"));

		SensorScalerInformation scaleInfo;
		status = aCamera.Size.SensorScaler.GetInfo(out scaleInfo);
		sb.AppendLine("Size.SensorScaler.GetInfo: " + (status == Status.SUCCESS
			? "Mode: " + scaleInfo.CurrentMode + " Factor: " + scaleInfo.FactorCurrent +
			  " min: " + scaleInfo.FactorRange.Minimum + " max: " + scaleInfo.FactorRange.Maximum +
			  " inc: " + scaleInfo.FactorRange.Increment + " num steps: " + scaleInfo.NumberOfSteps
			: "not implemented"));

		uEye.Types.AutoFeature.Information autoInfo;
		status = aCamera.AutoFeatures.GetInfo(out autoInfo);
		// Append rather than AppendLine, so the returned text has no trailing line break.
		sb.Append("AutoFeatures.GetInfo: " + (status == Status.SUCCESS
			? "BrightStatus.Value: " + autoInfo.BrightStatus.Value + " BrightStatus.Controller: " + autoInfo.BrightStatus.Controller +
			  " BrightStatus.CtrlStatus: " + autoInfo.BrightStatus.CtrlStatus + " BrightStatus.Error: " + autoInfo.BrightStatus.Error
			: "not implemented"));

		return sb.ToString();
	}
}
}
