/*
 * Wraps one uEye camera behind ICamera as a lazily created singleton, with most SDK calls
 * serialized through one shared static lock. Connect prepares driver-wide settings, opens and
 * configures the camera, allocates one image memory, hooks the frame event and then switches to
 * the low resolution preset. Captures pause live streaming, freeze a frame, turn the active image
 * memory into JPEG bytes through CollectImage and resume; in live mode each frame event pushes
 * JPEG bytes to StreamImageCaptured. The methods share UeyeCamera, CameraMemoryId and IsStreaming,
 * and most of them return null, 0 or do nothing until Connect has succeeded.
 */
using LanviZa.Interfaces.Camera;
using LanviZa.Log;
using LanviZa.Resources.Events;
using LanviZa.Resources.Log;
using LanviZa.Resources.Status;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using uEye;
using uEye.Defines;
using uEye.Types;
using ColorMode = uEye.Defines.ColorMode;

namespace LanviZa.UICamera
{
    /// <summary>
    /// Only one instance can exist: the constructor is private and callers reach it through
    /// Instance. No hardware is touched until Connect is called.
    /// </summary>
    public class Camera : ICamera
    {
        /// <summary>
        /// Guards only the creation of the singleton in Instance, so it never contends with camera
        /// work.
        /// </summary>
        static object instanceSyncLock = new object();
        /// <summary>
        /// Serializes SDK calls made from pool threads. Code holding it must not wait on another
        /// method that also takes it, because that method runs on a different pool thread and would
        /// block behind this one.
        /// </summary>
        static object cameraSyncLock = new object();

        /// <summary>
        /// Typed as the interface, so callers never see the concrete class.
        /// </summary>
        static Interfaces.Camera.ICamera _Instance;
        public static Interfaces.Camera.ICamera Instance
        {
            get
            {
                // Double-checked creation: the unlocked test skips the lock once the instance
                // exists. The second test inside the lock stops two threads that both saw null
                // from each building a camera.
                if (_Instance == null)
                {
                    lock (instanceSyncLock)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new Camera();
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Null means not connected; it is set from the result of Connect's setup task and cleared
        /// by Disconnect, and nearly every method tests it first.
        /// </summary>
        private uEye.Camera UeyeCamera { get; set; }

        /// <summary>
        /// Changed only after Acquisition.Capture or Stop reports success in EnableStreaming.
        /// CaptureImage and SetResolutionValues read it to decide whether to pause and later resume
        /// the live stream.
        /// </summary>
        bool IsStreaming { get; set; }

        /// <summary>
        /// Id of the image memory returned by Memory.Allocate, or null when none is held.
        /// SetResolutionValues frees and replaces it around each scaler change, and Disconnect
        /// frees it.
        /// </summary>
        int? CameraMemoryId { get; set; } = null;

        /// <summary>
        /// Snapshot of the camera information taken once during Connect; GetStatus hands back this
        /// stored value and it stays null until the information has been read.
        /// </summary>
        CameraStatus CameraStatus { get; set; }

        /// <summary>
        /// Raised from the frame handler with JPEG bytes; the data is null when the image could not
        /// be collected.
        /// </summary>
        public event EventHandler<CameraImageEventArgs> StreamImageCaptured;

        /// <summary>
        /// Reset to false at the start of each region in RunAutoExposure; that loop ends only when
        /// this is true, when its 30 second limit passes, or on cancellation.
        /// </summary>
        bool AutoExposureCompleted { get; set; } = false;

        private Camera()
        {

        }

        /// <summary>
        /// The whole setup runs on a pool thread under cameraSyncLock, and the lambda returns
        /// either a configured camera or null. Its result is assigned straight to UeyeCamera, so a
        /// failed attempt leaves the class disconnected. The method returns true only when a camera
        /// was stored.
        /// </summary>
        public async Task<bool> Connect()
        {
            UeyeCamera = await Task.Factory.StartNew(() =>
            {
                lock (cameraSyncLock)
                {
                    // Waits synchronously for the WMI lookup, which logs whether the device was
                    // seen; the setup below runs in either case.
                    bool usbFound = FindCameraUSBDevice().Result;

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Reading camera CPU Idle States", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    IdleState keepCpuActive;
                    // IdleState is a flag set; this reads on which power sources CPU idle states
                    // are disabled while the camera is open.
                    Configuration.CPUIdleState.GetDisableOnOpen(out keepCpuActive);

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"CPU Idle States: {keepCpuActive.ToString("G")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    // Anything other than both flags together triggers a change; for example OnAC
                    // alone differs from OnAC|OnDC and is rewritten. A failed write aborts before
                    // Init, so there is no camera handle to release.
                    if (keepCpuActive != (IdleState.OnAC | IdleState.OnDC))
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Setting camera CPU Idle States to: {(IdleState.OnAC | IdleState.OnDC).ToString("G")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        Status r = Configuration.CPUIdleState.SetDisableOnOpen(IdleState.OnAC | IdleState.OnDC);
                        if (r != Status.Success)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warn, $"Camera CPU Idle states was unchanged", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            return null;
                        }
                    }

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Reading camera IPO Thread state", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    bool ipoThreadEnabled;
                    Configuration.Ipo.GetEnable(out ipoThreadEnabled);


                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"IPO Thread state: {(ipoThreadEnabled ? "Enabled" : "Disabled")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);


                    // The flag is only switched on, never off; when it is already enabled nothing
                    // is written.
                    if (!ipoThreadEnabled)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Enabling IPO Thread state", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        ipoThreadEnabled = true;
                        Configuration.Ipo.SetEnable(ipoThreadEnabled);

                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"IPO Thread Enabled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }

                    // From here on, each fatal failure after a successful Init calls Exit before
                    // returning null, so the opened handle is released; failure of Init itself has
                    // nothing to release.
                    uEye.Camera camera = new uEye.Camera();
                    Status statusRet = Status.Success;

                    statusRet = camera.Init();
                    if (statusRet != Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Fatal, $"Camera initializing failed Status: {statusRet.ToString("G")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return null;
                    }

                    // A relative path, so File.Exists and the SDK resolve it against the process's
                    // current working directory.
                    const String iniFile = "uEyeSettings.ini";

                    if (System.IO.File.Exists(iniFile))
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Loading Settings from file: {iniFile}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                        string contents = null;
                        // The contents are read only so they can be logged; the SDK loads the
                        // settings from the path itself below.
                        using (StreamReader sr = new StreamReader(iniFile))
                        {
                            contents = sr.ReadToEnd();
                        }

                        if (!string.IsNullOrWhiteSpace(contents))
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Settings file contents:{Environment.NewLine}{contents}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        }
                        else
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Settings file empty: {iniFile}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        }

                        // A settings file that exists but fails to load is fatal, unlike a missing
                        // file, which is only logged.
                        statusRet = camera.Parameter.Load(iniFile);
                        if (statusRet != Status.Success)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Fatal, $"Error Loadings settings from file: {iniFile}  -  {statusRet.ToString("G")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            camera.Exit();
                            return null;
                        }
                    }
                    else
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"No Settings file found named: {iniFile}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Settings Loaded from file: {iniFile}", System.Reflection.MethodInfo.GetCurrentMethod().Name);


                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Retreiving Camera status", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    CameraInfo cameraInfo = new CameraInfo();

                    // Failing to read the camera information is fatal, because CameraStatus is
                    // built from it next.
                    statusRet = camera.Information.GetCameraInfo(out cameraInfo);
                    if (statusRet != Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Fatal, $"Camera information load failed", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        camera.Exit();
                        return null;
                    }

                    CameraStatus = new CameraStatus(cameraInfo.SerialNumber, cameraInfo.BoardType.ToString(), cameraInfo.Version, cameraInfo.Date, cameraInfo.ID, cameraInfo.CameraID);


                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Camera status retreived", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"{CameraStatus.ToString()}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Loading Camera Pixel Clock Range", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    int minClock;
                    int maxClock;
                    int incrClock;

                    // When the range cannot be read, 5 is used as the starting clock; otherwise
                    // the camera's reported minimum is used. Either value is only temporary,
                    // because EnableLowResolution sets the clock to 30 right after setup.
                    statusRet = camera.Timing.PixelClock.GetRange(out minClock, out maxClock, out incrClock);
                    if (statusRet != Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warn, $"Could not load Camera Pixel Clock Range", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        minClock = 5;
                    }
                    else
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Camera Pixel Clock range - Min: {minClock} Max: {maxClock} Increment: {incrClock}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }


                    int pixelClock = minClock;

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Setting Pixel Clock to: {pixelClock}", System.Reflection.MethodInfo.GetCurrentMethod().Name);


                    // A failed clock write is only a warning; setup continues with whatever clock
                    // the camera had.
                    statusRet = camera.Timing.PixelClock.Set(pixelClock);
                    if (statusRet != Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warn, $"Failed to set Pixel Clock to: {pixelClock}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                    else
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Set Pixel Clock to: {pixelClock}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }


                    SensorInfo sensorInfo;

                    statusRet = camera.Information.GetSensorInfo(out sensorInfo);

                    // Bayer colour sensors get the BGRA8Packed format and every other sensor gets
                    // Mono8, and CopyToBitmap later builds bitmaps from that format.
                    if (sensorInfo.SensorColorMode == SensorColorMode.Bayer)
                    {
                        statusRet = camera.PixelFormat.Set(ColorMode.BGRA8Packed);
                    }
                    else
                    {
                        statusRet = camera.PixelFormat.Set(ColorMode.Mono8);
                    }

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Allocating Camera Memory", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    int memoryId;

                    // This allocation is fatal when it fails; SetResolutionValues repeats the same
                    // call, with the same true argument, after each scaler change.
                    statusRet = camera.Memory.Allocate(out memoryId, true);
                    if (statusRet != Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Fatal, $"Allocate Memory failed", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        camera.Exit();
                        return null;
                    }

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Camera Memory Allocated", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    CameraMemoryId = memoryId;

                    // Hooked last, only on the success path; Disconnect removes it again.
                    camera.EventFrame += UiCamera_FrameEvent;

                    return camera;
                }
            });


            // Runs after the setup task has returned and released cameraSyncLock, because
            // SetResolutionValues takes that lock on its own pool thread.
            if (UeyeCamera != null)
            {
                await EnableLowResolution(null);
            }

            return UeyeCamera != null;
        }

        /// <summary>
        /// Makes up to 50 attempts and returns the first non-null JPEG, null after 50 failures, or
        /// null on cancellation or when not connected. Each attempt pauses streaming when it is on,
        /// freezes one frame under the lock, collects it, then restores the stream.
        /// </summary>
        public async Task<byte[]> CaptureImage(CancellationTokenSource cancelToken)
        {
            int tryCount = 0;
            Status statusRet = Status.Success;
            byte[] result = null;

            if (UeyeCamera == null)
            {
                return null;
            }

            // tryCount rises only when an attempt yields no bytes; for example, two failed freezes
            // followed by a good one leave tryCount at 2 and return the third attempt's bytes.
            while (tryCount < 50)
            {

                // A cancellation seen inside CollectImage returns null and counts as a failed
                // attempt, and this check then ends the loop on the next pass.
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.CaptureImage cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return null;
                }

                // Captured fresh on every attempt, so the resume step restores the state that
                // attempt started from.
                bool wasStreaming = IsStreaming;

                if (wasStreaming)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Currently streaming pause stream to get image - Try Count: {tryCount + 1}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    await EnableStreaming(false, cancelToken);
                }

                // The lock covers only the freeze; it is released before CollectImage, which takes
                // the same lock on another pool thread.
                lock (cameraSyncLock)
                {
                    statusRet = UeyeCamera.Acquisition.Freeze(DeviceParameter.Wait);
                }
                if (statusRet != Status.Success)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, $"Image could not be captured [UiCamera.Acquisition.Freeze(DeviceParameter.Wait)]: {statusRet}  - Try Count: {tryCount + 1}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    uEye.Defines.Status genericStatus;
                    string errMessage = string.Empty;

                    // The lookup only adds detail to the log; result stays null, so the attempt is
                    // still counted as a failure.
                    statusRet = UeyeCamera.Information.GetLastError(out genericStatus, out errMessage);
                    if (statusRet == Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, $"Detailed error message for status: {statusRet}  -  {errMessage}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                    else
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, $"Could not get a detailed error message", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    result = await CollectImage(cancelToken);
                }

                // The stream is resumed even after a failed attempt, and the next attempt pauses
                // it again.
                if (wasStreaming)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Resuming streaming - Try Count: {tryCount + 1}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    await EnableStreaming(true, cancelToken);
                }

                if (result == null)
                {
                    ++tryCount;
                    continue;
                }
                else
                    break;
            }

            return result;
        }

        /// <summary>
        /// async void because the SDK event signature returns void; the SDK's call returns at the
        /// first await, and the image is collected and published later on a pool thread.
        /// </summary>
        private async void UiCamera_FrameEvent(object sender, EventArgs e)
        {
            // Events whose sender is not a uEye.Camera are ignored.
            if (!(sender is uEye.Camera))
            {
                return;
            }

            byte[] imageData;

            imageData = await CollectImage(null);

            // The null-conditional call skips raising when there are no subscribers; subscribers
            // may receive null data if collection failed or the camera was disconnected in
            // between.
            StreamImageCaptured?.Invoke(this, new CameraImageEventArgs(imageData));

            imageData = null;
        }

        /// <summary>
        /// Stops acquisition, frees the image memory, closes the camera, unhooks the frame handler
        /// and clears UeyeCamera under cameraSyncLock. Every exception is swallowed, so the
        /// returned task always completes normally, and with no camera connected it does nothing.
        /// </summary>
        public async Task Disconnect()
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    lock (cameraSyncLock)
                    {
                        if (UeyeCamera != null)
                        {
                            UeyeCamera.Acquisition.Stop();

                            if (CameraMemoryId.HasValue)
                            {
                                // CameraMemoryId is cleared right after the free, so neither a
                                // second Disconnect nor a later resolution change frees the same
                                // id again.
                                UeyeCamera.Memory.Free(CameraMemoryId.Value);
                                CameraMemoryId = null;
                            }

                            UeyeCamera.Exit();
                            UeyeCamera.EventFrame -= UiCamera_FrameEvent;
                            UeyeCamera.Messaging.Disable(Message.Device);
                            UeyeCamera = null;
                        }
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Tries up to 5 times and stops at the first Success; if all five fail, nothing reports
        /// it. Unlike EnableStreaming and SetResolutionValues, the SDK call is made without
        /// cameraSyncLock.
        /// </summary>
        public async Task SetExposure(double exposure, CancellationTokenSource cancelToken)
        {
            await Task.Factory.StartNew(() =>
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return;
                }
                if (UeyeCamera != null)
                {
                    for (int t = 0; t < 5; t++)
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            return;
                        }
                        if (UeyeCamera.Timing.Exposure.Set(exposure) == uEye.Defines.Status.Success)
                        {
                            break;
                        }
                    }

                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// true starts live acquisition with Capture and false stops it; IsStreaming changes only
        /// when the SDK call succeeds, so a failure leaves the previous value.
        /// </summary>
        public async Task EnableStreaming(bool enable, CancellationTokenSource cancelToken)
        {
            await Task.Factory.StartNew(() =>
            {
                // The unlocked test avoids taking the lock when there is no camera; the repeat
                // inside the lock covers a Disconnect that clears UeyeCamera between the two.
                if (UeyeCamera == null)
                {
                    return;
                }
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.EnableStreaming cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return;
                }
                lock (cameraSyncLock)
                {
                    if (UeyeCamera != null)
                    {
                        if (enable)
                        {
                            if (UeyeCamera.Acquisition.Capture() != uEye.Defines.Status.Success)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Fatal, $"Start Live Video failed", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                return;
                            }

                            IsStreaming = true;
                            // Cancellation seen here only logs: live acquisition has already
                            // started and IsStreaming stays true.
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.EnableStreaming cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                return;
                            }
                        }
                        else
                        {
                            if (UeyeCamera.Acquisition.Stop() != uEye.Defines.Status.Success)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Fatal, $"Stop Live Video failed", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                return;
                            }

                            IsStreaming = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Pixel clock 30 with scaler factor 8; Connect applies it after setup, and the medium and
        /// high presets pass through it first.
        /// </summary>
        public async Task EnableLowResolution(CancellationTokenSource cancelToken)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Switching to low resolution", System.Reflection.MethodInfo.GetCurrentMethod().Name);

            await SetResolutionValues(30, 8, SensorScalerMode.Enable, cancelToken);

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Finished switching to low resolution", System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Reads the current exposure, drops to the low preset, rewrites the exposure rounded up,
        /// then applies pixel clock 17 with factor 4. The exposure is written while the camera is
        /// on the low preset, before the final change.
        /// </summary>
        public async Task EnableMediumResolution(CancellationTokenSource cancelToken)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Switching to medium resolution", System.Reflection.MethodInfo.GetCurrentMethod().Name);

            double? currentExposure = await GetExposure(cancelToken);

            await EnableLowResolution(cancelToken);

            if (currentExposure != null)
            {
                // Ceiling only rounds up: 12.3 becomes 13, while 12.0 stays 12.
                double newExposure = Math.Ceiling(currentExposure.Value);
                await SetExposure(newExposure, cancelToken);
            }

            await SetResolutionValues(17, 4, SensorScalerMode.Enable, cancelToken);

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Finished switching to medium resolution", System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Same sequence as the medium preset, ending at pixel clock 5 with factor 1.
        /// </summary>
        public async Task EnableHighResolution(CancellationTokenSource cancelToken)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Switching to high resolution", System.Reflection.MethodInfo.GetCurrentMethod().Name);

            double? currentExposure = await GetExposure(cancelToken);

            await EnableLowResolution(cancelToken);

            if (currentExposure != null)
            {
                double newExposure = Math.Ceiling(currentExposure.Value);
                await SetExposure(newExposure, cancelToken);
            }

            await SetResolutionValues(5, 1, SensorScalerMode.Enable, cancelToken);

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Finished switching to high resolution", System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Pauses the stream, then under the lock sets the pixel clock, frees the image memory,
        /// sets the sensor scaler and allocates new memory, and finally resumes the stream. Each
        /// cancelled return skips the resume step, so a stream paused here stays stopped, and it
        /// can also leave CameraMemoryId null.
        /// </summary>
        private async Task SetResolutionValues(int pixelClock, int sensorScaler, SensorScalerMode scalerMode, CancellationTokenSource cancelToken)
        {
            await Task.Factory.StartNew(() =>
            {
                bool wasStreaming = this.IsStreaming;

                if (wasStreaming)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Currently streaming pause stream to change resolution - Pixel Clock: {pixelClock} Mode: {scalerMode.ToString("G")} Factor: {sensorScaler}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    // Blocking on EnableStreaming is done before this thread takes cameraSyncLock,
                    // since EnableStreaming needs that lock on its own pool thread.
                    EnableStreaming(false, cancelToken).Wait();
                }

                lock (cameraSyncLock)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return;
                    }

                    if (UeyeCamera != null)
                    {
                        // Up to 3 attempts; after three failures the method still goes on to
                        // change the memory and the scaler.
                        for (int t = 0; t < 3; t++)
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                return;
                            }
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Trying to set pixel clock to: {pixelClock} Attempt #: {t + 1}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                            if (UeyeCamera.Timing.PixelClock.Set(pixelClock) == uEye.Defines.Status.Success)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Completed setting pixel clock to: {pixelClock} Attempt #: {t + 1}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                break;
                            }
                            else
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warn, $"Failed to set pixel clock to: {pixelClock} Attempt #: {t + 1}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                        }

                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            return;
                        }

                        // The image memory is freed before the scaler change, and a new one is
                        // allocated only after the scaler call succeeds.
                        if (CameraMemoryId.HasValue)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Freeing camera memory before changing mode: {CameraMemoryId.Value.ToString()}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                return;
                            }

                            // On a successful free, CameraMemoryId is cleared before the new
                            // allocation replaces it.
                            if (UeyeCamera.Memory.Free(CameraMemoryId.Value) == uEye.Defines.Status.Success)
                            {
                                CameraMemoryId = null;
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Camera memory freed before changing mode", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                            else
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Camera memory not freed before changing mode", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                        }

                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            return;
                        }

                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Setting sensor scaler - Mode: {scalerMode.ToString("G")} Factor: {sensorScaler}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                        // When this call fails, no new memory is allocated, so CameraMemoryId
                        // stays null after a successful free above.
                        if (UeyeCamera.Size.SensorScaler.Set(scalerMode, sensorScaler) == uEye.Defines.Status.Success)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Successfully set sensor scaler - Mode: {scalerMode.ToString("G")} Factor: {sensorScaler}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                return;
                            }

                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Allocating camera memory after changing mode", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                            if (UeyeCamera.Memory.Allocate(out int id, true) == uEye.Defines.Status.Success)
                            {
                                CameraMemoryId = id;
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Successfully allocated camera memory after changing mode: {CameraMemoryId.Value.ToString()}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                            else
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Failed to allocate camera memory after changing mode", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            }
                        }
                    }
                }

                // Checked after the lock is released; a cancellation here also leaves a paused
                // stream stopped.
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.SetResolutionValues cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return;
                }

                // Resumes only if the stream was live when this method started, again blocking
                // outside the lock.
                if (wasStreaming)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Resume streaming after change resolution - Pixel Clock: {pixelClock} Mode: {scalerMode.ToString("G")} Factor: {sensorScaler}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    EnableStreaming(true, cancelToken).Wait();
                }
            });
        }

        /// <summary>
        /// Returns the exposure the SDK reports, or null when cancelled or not connected; the read
        /// is made without cameraSyncLock.
        /// </summary>
        private async Task<Double?> GetExposure(CancellationTokenSource cancelToken)
        {
            return await Task<Double?>.Factory.StartNew(() =>
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.GetExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return null;
                }

                if (UeyeCamera != null)
                {
                    double exposure = 0;
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.GetExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return null;
                    }

                    UeyeCamera.Timing.Exposure.Get(out exposure);

                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.GetExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return null;
                    }

                    return exposure;
                }

                return null;
            });
        }

        /// <summary>
        /// Chooses a measurement region, enables the software auto-shutter, waits, disables it,
        /// reads the resulting exposure and applies it with SetExposure. It returns that exposure,
        /// or 0 on cancellation.
        /// </summary>
        public async Task<double> RunAutoExposure(Rectangle? boundingBox, CancellationTokenSource cancelToken)
        {
            return await Task<double>.Factory.StartNew(() =>
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.RunAutoExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return 0d;
                }

                Rectangle rect;

                List<Rectangle> rectangles = new List<Rectangle>();

                // The list always holds exactly one rectangle: the caller's box, or the built-in
                // region when none is given.
                if (boundingBox != null)
                {
                    rect = boundingBox.Value;
                    rectangles.Add(rect);
                }
                else
                {
                    // System.Drawing order: x 400, y 1100, width 3440, height 400.
                    rect = new Rectangle(400, 1100, 3440, 400);
                    rectangles.Add(rect);
                }

                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.RunAutoExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return 0d;
                }

                double avgExposures = 0;
                // origRect is read before the regions are processed.
                Rectangle origRect = new Rectangle();

                // preserve current overlay, if any.
                UeyeCamera.Size.AOI.Get(out origRect);
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.RunAutoExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return 0d;
                }

                foreach (Rectangle rounIt in rectangles)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.RunAutoExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return 0d;
                    }
                    // Cleared before the shutter is enabled for this region, so the loop below
                    // waits afresh for each one.
                    AutoExposureCompleted = false;
                    double currentExposure;
                    UeyeCamera.Timing.Exposure.Get(out currentExposure);

                    // Set auto brightness ROI
                    UeyeCamera.Size.AOI.SetAutoBrightness(rounIt);

                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    UeyeCamera.AutoFeatures.Software.Shutter.SetEnable(ActivateMode.Enable);

                    // 30 seconds gives 30000 milliseconds, compared against ElapsedMilliseconds.
                    double timeout = TimeSpan.FromSeconds(30).TotalMilliseconds;

                    // The loop spins without sleeping, keeping this pool thread busy until the
                    // flag is set, the limit passes or cancellation arrives.
                    while (!AutoExposureCompleted)
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.RunAutoExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            // The auto shutter is switched off before the cancelled return, so it
                            // is not left running.
                            UeyeCamera.AutoFeatures.Software.Shutter.SetEnable(ActivateMode.Disable);
                            return 0d;
                        }

                        if (watch.ElapsedMilliseconds >= timeout)
                        {
                            break;
                        }
                    }

                    // Disabled on both the completed and the timed-out path, before the resulting
                    // exposure is read.
                    UeyeCamera.AutoFeatures.Software.Shutter.SetEnable(ActivateMode.Disable);
                    watch.Stop();
                    double elapsed = watch.ElapsedMilliseconds;
                    watch = null;

                    double newExposure;
                    UeyeCamera.Timing.Exposure.Get(out newExposure);

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Trace, $"Auto Exposure time: {elapsed}ms Exposure: {newExposure}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    avgExposures += newExposure;
                }

                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.RunAutoExposure cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    return 0d;
                }


                // The count is always 1 here, so the result equals the single reading; for
                // example, a reading of 20.5 gives 20.5, and the list is never empty, so there is
                // no division by zero.
                double finalExposure = avgExposures / rectangles.Count;

                // Blocks this pool thread until the exposure has been written, so callers see it
                // applied once the returned task completes.
                SetExposure(finalExposure, cancelToken).Wait();

                return finalExposure;
            });
        }

        /// <summary>
        /// Returns the snapshot taken during Connect without touching the camera; the token is not
        /// used.
        /// </summary>
        public async Task<CameraStatus> GetStatus(CancellationTokenSource cancelToken)
        {
            return await Task<CameraStatus>.Factory.StartNew(() =>
            {
                return CameraStatus;
            });
        }

        /// <summary>
        /// The lock is taken in two separate blocks because C# forbids await inside a lock and
        /// CaptureImage takes the lock itself. The measure area is set in preset slot 1, a frame is
        /// captured so the SDK has an image to measure, and the value from slot 1 is read back. It
        /// returns 0 when not connected.
        /// </summary>
        public async Task<UInt32> MeasureSharpness(Rectangle areaOfInterest, CancellationTokenSource cancelToken)
        {
            UInt32 avgSharpness = 0;

            lock (cameraSyncLock)
            {
                if (UeyeCamera != null)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, "Settng AOI preset", MethodInfo.GetCurrentMethod().Name);

                    // Slot 1 is used both here and in the inquiry below; when setting fails, it is
                    // only left out of the log and the capture still runs.
                    if (UeyeCamera.Image.Measure.SetAOI(1, areaOfInterest) == Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, "AOI preset set", MethodInfo.GetCurrentMethod().Name);
                    }
                }
            }

            // The returned bytes are discarded; only the capture itself is needed before the
            // inquiry.
            await CaptureImage(cancelToken);

            lock (cameraSyncLock)
            {
                if (UeyeCamera != null)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, "Inquiring sharpness", MethodInfo.GetCurrentMethod().Name);

                    Rectangle currAOI;
                    UInt32 numDetectFields;
                    UeyeCamera.Image.Measure.Inquire(1, out currAOI, out numDetectFields);
                    // The count from the inquiry's last out parameter is what the method returns
                    // as sharpness.
                    avgSharpness = numDetectFields;
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Shapness: {numDetectFields}", MethodInfo.GetCurrentMethod().Name);
                }
            }

            return avgSharpness;
        }

        /// <summary>
        /// Under cameraSyncLock, reads the active image memory id, copies that memory into a Bitmap
        /// and encodes it as JPEG bytes. It returns null when not connected, on cancellation or on
        /// an SDK error status. Exceptions propagate and fault the returned task, while the bitmap
        /// is always disposed.
        /// </summary>
        private async Task<Byte[]> CollectImage(CancellationTokenSource cancelToken)
        {
            return await Task<byte[]>.Factory.StartNew(() =>
            {
                byte[] result = null;

                // The lock is held across the copy and the encoding, so no other locked SDK call
                // can run until the bytes are ready; returning from inside the lock releases it.
                lock (cameraSyncLock)
                {
                    if (UeyeCamera == null)
                    {
                        return null;
                    }

                    Status statusRet = Status.Success;

                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.CollectImage cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return null;
                    }

                    int ActMemId;
                    // The memory is read from whichever buffer the SDK reports as active, not from
                    // CameraMemoryId.
                    statusRet = UeyeCamera.Memory.GetActive(out ActMemId);

                    if (statusRet != Status.Success)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, $"Failed to get active image memory from camera [UiCamera.Memory.GetActive(out int s32MemID)] - Status: {statusRet.ToString("G")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return null;
                    }

                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.CollectImage cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        return null;
                    }

                    Bitmap bitmap = null;
                    try
                    {
                        statusRet = UeyeCamera.Memory.CopyToBitmap(ActMemId, out bitmap);
                        if (statusRet != Status.Success)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, $"Failed to copy image from camera [UiCamera.Memory.CopyToBitmap(s32MemID, out img)] - Status: {statusRet.ToString("G")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            return null;
                        }

                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"Camera.CollectImage cancelled", System.Reflection.MethodInfo.GetCurrentMethod().Name);
                            return null;
                        }

                        using (MemoryStream stream = new MemoryStream())
                        {
                            // JPEG is written at the encoder's default settings.
                            bitmap.Save(stream, ImageFormat.Jpeg);
                            // ToArray hands back a trimmed copy of the stream's contents, so
                            // callers get the JPEG bytes as the stream held them when saving
                            // ended.
                            result = stream.ToArray();
                        }

                    }
                    catch (Exception)
                    {
                        // A bare throw rethrows the exception with its original stack trace, after
                        // the finally block has disposed the bitmap.
                        throw;
                    }
                    finally
                    {
                        // Runs on every path, including the early returns after a failed copy or a
                        // cancellation.
                        if (bitmap != null)
                        {
                            bitmap.Dispose();
                            bitmap = null;
                        }
                    }

                }

                return result;
            });
        }

        /// <summary>
        /// Static and independent of any connected camera, so it logs through typeof(Camera)
        /// instead of this.GetType().
        /// </summary>
        private static async Task<bool> FindCameraUSBDevice()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                // Win32_USBHub is queried through WMI. A match requires the exact full DeviceID
                // string, instance path included. A host without WMI counts as not found.
                try
                {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_USBHub"))
                {
                    ManagementObjectCollection devices = searcher.Get();

                    bool deviceFound = false;
                    string deviceName = string.Empty;

                    // Stops at the first hub whose DeviceID matches and keeps its Description for
                    // the log.
                    foreach (ManagementBaseObject device in devices)
                    {
                        if (string.Equals((string)device.GetPropertyValue("DeviceID"), "USB\\VID_1409&PID_1495\\6&1DBC030D&0&1"))
                        {
                            deviceFound = true;
                            deviceName = (string)device.GetPropertyValue("Description");
                            break;
                        }
                    }

                    // The collection is disposed explicitly, while the using block disposes the
                    // searcher.
                    devices.Dispose();

                    MessageLog.Instance.LogMessage(typeof(Camera), MessageType.Debug, $"USB Camera {(deviceFound ? "" : "Not ")}Found{(deviceFound ? $" - Name: {deviceName}" : "")}", System.Reflection.MethodInfo.GetCurrentMethod().Name);

                    return deviceFound;
                }
                }
                catch (Exception ex)
                {
                    // Any failure to enumerate is logged at Debug and reported as not found rather
                    // than thrown.
                    MessageLog.Instance.LogMessage(typeof(Camera), MessageType.Debug, $"USB devices could not be listed: {ex.Message}", nameof(FindCameraUSBDevice));
                    return false;
                }
            });
        }


    }
}
