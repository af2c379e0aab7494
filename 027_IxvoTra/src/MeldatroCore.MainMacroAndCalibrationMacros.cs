/*
 * Runs the instrument's measurement and calibration sequences by chaining blocking macro commands
 * for the camera drive, the cassette stepper, the illumination and status LEDs and the uEye
 * camera. The measurement is one queued background delegate that finds the inserted cassette,
 * centers on well 1, settles and captures, re-homes the camera, moves on to well 2, settles and
 * captures again, and then ejects. The Ueye* helpers share one convention: they return true only
 * after they have already called TakeMeasurementAborted, so each caller simply returns.
 * abortMacroCommand is polled between blocking steps, and once it is set the measurement and the
 * V2 calibration leave early. Calibration V1 and V2 both center the cassette, run two camera
 * calibration passes and store the outcome in theCalibrationResults before raising the finished
 * event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.Async;
using WebServices.Services;
using DeviceLib.PCTimer;
using LanviZa;
using IxvoTra.Camera;
using ApplicationController;
using ElbeRen.GUI.Dialogs;
using Norrotra.Bririno.DAL;
using DeviceLib.uEye;
using uEyeCamera;

namespace IxvoTra
{
    public partial class MeldatroCore : IDisposable
    {
        #region Main Macro Command
        /// <summary>
        /// Queues the measurement delegate and blocks the caller until the queue has started or
        /// completed it. byPassed starts true and is cleared as the delegate's first step. If it is
        /// still true after the wait, the delegate had not begun running, so an error is logged and
        /// the queued call is cancelled. A Result of AsyncAction.Wait also leads to an error log
        /// and CancelOrAbort.
        /// </summary>
        private void MacroCommandTakeMeasurementContinuousHardwareV3Async()
        {
            bool byPassed = true;
            AsyncRes asr = Async.Do(new Dlg(delegate()
            {
                // 34.965 × 6 = 209.79, and this is multiplied by 6 again below. The first well
                // move is therefore (long)1258.74 = 1258 beyond the position where
                // UeyeFindCassette stopped.
                double cassetteMicronWellCenterDistance = 34.965d * 6;
                byPassed = false;
                // The timestamp is taken before any motion, so it marks the start of the whole run
                // and not the moment of capture.
                MicroscopeImage.TakeMeasurementTime = DateTime.Now;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandTakeMeasurement) { Properties = this.Properties });
                // The state is reset to Unknown here. UeyeFindCassette and the well helpers then
                // advance it through EjectionTray, WaitForCassetteAndGoToWellCenter, Well1,
                // TransferingWell1To2 and Well2.
                TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
                if (abortMacroCommand) { TakeMeasurementAborted(); return; }
                MacroCommandCameraHome(); if (abortMacroCommand) { TakeMeasurementAborted(); return; }
                MacroCommandCameraToTip(); if (abortMacroCommand) { TakeMeasurementAborted(); return; }
                MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.High);
                // busyWithMainTask is raised only after the camera has reached the tip and
                // switched to high resolution. Both the normal end and TakeMeasurementAborted
                // clear it.
                busyWithMainTask = true;
                // The hard cast requires the camera device to be a UEyeCameraDevice. The range
                // read here at high resolution is only logged, because UeyeFindCassette overwrites
                // tempExposureRangeLow through its out parameter with the range read after
                // switching to low resolution.
                UEyeCameraDevice tempUEyeCamera = (UEyeCameraDevice)TheMicroscopeCamera.CameraDevice;
                DeviceParameterDoubleRange tempExposureRangeLow = tempUEyeCamera.GetExposureParameter();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Exposure low high range and value: " + tempExposureRangeLow);
                // Each Ueye* helper returns true only on abort, after it has run
                // TakeMeasurementAborted itself. The delegate therefore just returns here.
                if (UeyeFindCassette(tempUEyeCamera, out tempExposureRangeLow)) return;
                long cassetteMotionInMicrons = (long)(cassetteMicronWellCenterDistance * 6d);
                long newTargetPosition = TheCassette.CurrentAbsoluteMicroPosition + cassetteMotionInMicrons;
                MacroCommandCassetteGoToPosition((int)newTargetPosition);
                // Driving forward, UeyeGoToWell1 runs GoToWhiteOut and then centers within 300
                // ahead of where that search stopped. It keeps the low-resolution exposure and
                // gain set by UeyeFindCassette.
                if (UeyeGoToWell1()) return;
                SleepCassette(true);
                // Passing true adds the initial settle wait before the first capture. The well 2
                // capture passes false, so only the after-move wait applies there.
                if (UeyeCaptureImages(true)) return;
                if (abortMacroCommand) { TakeMeasurementAborted(); return; }
                // The camera is homed and sent back to the tip between the wells, repeating the
                // moves made before the first capture.
                MacroCommandCameraHome(); if (abortMacroCommand) { TakeMeasurementAborted(); return; }
                MacroCommandCameraToTip(); if (abortMacroCommand) { TakeMeasurementAborted(); return; }
                // Well 2 reuses the exposure range that UeyeFindCassette read at low resolution,
                // which matches the low resolution UeyeGoToWell2 switches to.
                if (UeyeGoToWell2(tempExposureRangeLow)) return;
                SleepCassette(true);
                if (UeyeCaptureImages(false)) return;
                // On the normal end the cassette is ejected, the LEDs are turned off, the flags
                // are cleared and streaming stops, all before the finished event is raised.
                MacroCommandCassetteEject();
                MacroCommandIlluminationLed(0);
                MacroCommandStatusLedGreen(false);
                busyWithMainTask = false;
                MacroCommandCameraStopStreaming();
                executingApiCommand = false;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement) { Properties = this.Properties });
            }), ReenteranceMode.Queue);
            // The 100 ms pause gives the queue a chance to pick up the delegate. The loop then
            // polls every preQueCommandWait ms until the delegate has started or completed, so
            // this method keeps blocking while earlier queued commands are still running.
            Thread.Sleep(100);
            while (!asr.IsStarted && !asr.IsCompleted) { Thread.Sleep(preQueCommandWait); }
            if (asr != null && asr.Result == AsyncAction.Wait)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error,
                    "MacroCommandTakeMeasurementHardwareV3Async() still active.");
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Warning,
                    "MacroCommandTakeMeasurementHardwareV3Async() will try and abort.");
                asr.CancelOrAbort();
            }
            if (byPassed)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Error,
                    "MacroCommandTakeMeasurementHardwareV3Async() has been bypassed.");
                if (asr != null)
                {
                    MessageHandler.Instance.RaiseMessage(
                        MessageHandler.MessageEventTypes.Warning,
                        "MacroCommandTakeMeasurementHardwareV3Async() will try and abort.");
                    asr.CancelOrAbort();
                }
            }
        }



        /// <summary>
        /// Measures the light blob centroid at the well-search exposure. It does not itself change
        /// resolution or LEDs. It grabs a frame through the stream or a single grab, copies
        /// CameraImage and searches with the 235/255 gray threshold. When a blob is found, its
        /// centroid and bounding box replace lastCentroid and lastCaptureBoundingBox; otherwise
        /// both keep their previous values.
        /// </summary>
        private void CalculateCentroid()
        {
            // The setting is multiplied by 1000, so a value of 20 sets an exposure of 20000.
            // UeyeFindCassette labels the same product in [us].
            TheMicroscopeCamera.SetValueParameter(Properties.CameraUEyeMasterExposureWellSearchValue * 1000, "Exposure");

            if (uEyeStreaming)
            {
                MacroCommandCameraStartStreaming();
            }
            else
            {
                MacroCommandGrabImageNoStreaming(false);
            }

            // The blob search works on a cloned Bitmap, independent of CameraImage.
            Bitmap tempBitmap = (Bitmap)CameraImage.Clone();
            CalibrationResult centroidResult = new CalibrationResult();
            float useGrayThresh = 235.0f / 255.0f;
            ImageProcessing.Blob blobPick = FindLightBlob(tempBitmap, centroidResult.MinBlobThresh, useGrayThresh);
            centroidResult.BlobList.Add(new BlobStatsSteps(blobPick)
            {
                Steps = TheCassette.CurrentAbsoluteMicroPosition
            });
            if (blobPick != null)
            {
                lastCentroid = new Vector2D((float)blobPick.GetBlobProperty(ImageProcessing.Blob.BlobProperties.CentroidX), (float)blobPick.GetBlobProperty(ImageProcessing.Blob.BlobProperties.CentroidY));
                lastCaptureBoundingBox = blobPick.BoundingBox;
            }
        }


        /// <summary>
        /// Takes the measurement images at the current well. It first repeats the centroid search
        /// at high resolution under whatever exposure is active. It then sets the measurement
        /// exposure (CameraUEyeExposureValue × 1000, truncated to int) with gain 0, waits 200 ms
        /// and lights the illumination LED at IlluminationValue. After the settle waits it captures
        /// through the streaming or non-streaming path. It returns true when aborted, after
        /// TakeMeasurementAborted, and false after a completed capture.
        /// </summary>
        private bool UeyeCaptureImages(bool doInitialSettleWait)
        {


            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.High);

            if (uEyeStreaming)
            {
                MacroCommandCameraStartStreaming();
            }
            else
            {
                MacroCommandGrabImageNoStreaming(false);
            }

            Bitmap tempBitmap = (Bitmap)CameraImage.Clone();
            CalibrationResult centroidResult = new CalibrationResult();
            float useGrayThresh = 235.0f / 255.0f;
            ImageProcessing.Blob blobPick = FindLightBlob(tempBitmap, centroidResult.MinBlobThresh, useGrayThresh);
            centroidResult.BlobList.Add(new BlobStatsSteps(blobPick)
            {
                Steps = TheCassette.CurrentAbsoluteMicroPosition
            });
            if (blobPick != null)
            {
                lastCentroid = new Vector2D((float)blobPick.GetBlobProperty(ImageProcessing.Blob.BlobProperties.CentroidX), (float)blobPick.GetBlobProperty(ImageProcessing.Blob.BlobProperties.CentroidY));
                lastCaptureBoundingBox = blobPick.BoundingBox;
            }
            // The switch from the search exposure to the measurement exposure happens only after
            // the centroid has been taken, so the blob search runs under the previous settings.
            TheMicroscopeCamera.SetValueParameter((int)(Properties.CameraUEyeExposureValue * 1000.0), "Exposure");
            TheMicroscopeCamera.SetValueParameter(0, "MasterGain");

            MacroCommandWait(200);
            MacroCommandIlluminationLed(Properties.IlluminationValue);
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }

            // Elapsed seconds from sw0 are charged against the configured waits. They go first
            // against the initial wait when doInitialSettleWait is set, then any remainder,
            // truncated to whole seconds, goes against the after-move wait, clamped at zero.
            // Example: pre 10, post 5, elapsed 12.4 with the initial wait gives pre 0 and 2.4 left
            // over, so post becomes 5 − 2 = 3.
            System.Diagnostics.Stopwatch sw0 = new System.Diagnostics.Stopwatch();
            sw0.Start();
            sw0.Stop();
            double overalTimeSec = sw0.Elapsed.TotalSeconds;
            int waitPreCommandSec = Properties.WaitTimeBeforeMeasuremntInitialSec;
            int waitPostCommandSec = Properties.WaitTimeBeforeMeasuremntAfterMoveSec;

            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }

            if (doInitialSettleWait)
            {
                if (waitPreCommandSec <= overalTimeSec)
                {
                    overalTimeSec -= waitPreCommandSec;
                    waitPreCommandSec = 0;
                }
                else
                {
                    // When the initial wait exceeds the elapsed time, the whole elapsed time is
                    // used up here and the after-move wait stays unchanged. Example: pre 10 and
                    // elapsed 3.5 give pre 7.
                    waitPreCommandSec -= (int) overalTimeSec;
                    overalTimeSec = 0;
                }
            }

            // Without the initial wait, all of the elapsed time lands here. Example: elapsed 12.4
            // and post 5 give 5 − 12 = −7, which is clamped to 0.
            waitPostCommandSec -= (int)overalTimeSec;
            if (waitPostCommandSec < 0)
            {
                waitPostCommandSec = 0;
            }

            if (doInitialSettleWait)
            {
                // Each wait is bracketed by Started and Finished events that carry the same
                // millisecond value, so listeners get the duration before the wait begins.
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntInitial) { WaitTimeMs = waitPreCommandSec * 1000 });
                MacroCommandWait(waitPreCommandSec * 1000);
                if (abortMacroCommand) { TakeMeasurementAborted(); return true; }
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntInitial) { WaitTimeMs = waitPreCommandSec * 1000 });
            }

            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = waitPostCommandSec * 1000 });
            MacroCommandWait(waitPostCommandSec * 1000);
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = waitPostCommandSec * 1000 });
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }

            // The capture path follows the same uEyeStreaming choice as the grab above.
            if (uEyeStreaming)
            {
                MacroCommandCameraCaptureImages();
            }
            else
            {
                MacroCommandCameraCaptureImagesNoStreaming();
            }
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }
            return false;
        }

        public void RunAutoExposureAsync()
        {
        }

        public void CalculateCentroidAndRunAutoExposureAsync()
        {
        }

        /// <summary>
        /// Moves from well 1 to well 2 and centers there. It switches to low resolution, full LED,
        /// the well-search exposure capped at the camera maximum, and the well-search gain. It then
        /// travels (long)(34.965 × 30) = 1048 forward, runs GoToWhiteOut with 235/255 and 10000,
        /// and centers between the stop position and 300 beyond it. It returns true when aborted,
        /// after TakeMeasurementAborted, and false with the state set to Well2.
        /// </summary>
        private bool UeyeGoToWell2(DeviceParameterDoubleRange tempExposureRangeLow)
        {
            double cassetteMicronWellCenterDistance = 34.965 * 30d;
            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.Low);

            MacroCommandIlluminationLed(255);

            if (uEyeStreaming)
            {
                MacroCommandCameraStartStreaming();
            }
            else
            {
                MacroCommandGrabImageNoStreaming(true);
            }

            // The setting is scaled by 1000 and capped at floor(Max × 1000). Example: a setting of
            // 50 with Max 33.3 gives 50000 > 33300, so a warning is logged and 33300 is used.
            int useMs = Properties.CameraUEyeMasterExposureWellSearchValue * 1000;
            if (useMs > tempExposureRangeLow.Max * 1000.0)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Warning,
                    "The target exposure value: " + useMs.ToString() +
                    "[us] can not be reached, using the maximum instead: " +
                    ((tempExposureRangeLow.Max * 1000.0)).ToString() + "[us]");
                useMs = (int)(Math.Floor(tempExposureRangeLow.Max * 1000));
            }
            TheMicroscopeCamera.SetValueParameter(useMs, "Exposure");
            TheMicroscopeCamera.SetValueParameter(Properties.CameraUEyeMasterGainWellSearchValue, "MasterGain");

            MacroCommandWait(200);
            // The transfer state is set after the 200 ms settle pause and before the stepper
            // moves.
            TheCassette.State = MeldatroConstants.CassetteStates.TransferingWell1To2;
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }

            long cassetteMotionInMicrons = (long)(cassetteMicronWellCenterDistance);
            long newTargetPosition = TheCassette.CurrentAbsoluteMicroPosition + cassetteMotionInMicrons;
            MacroCommandCassetteGoToPosition((int)newTargetPosition);
            if (abortMacroCommand)
            {
                TakeMeasurementAborted();
                return true;
            }
            GoToWhiteOut(.92156863f, 10000);
            if (abortMacroCommand)
            {
                TakeMeasurementAborted();
                return true;
            }
            GoToWellCenter(
                .92156863f,
                (int)CassetteStepper.CurrentAbsoluteMicroPosition,
                (int)(CassetteStepper.CurrentAbsoluteMicroPosition + 300));
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }

            TheCassette.State = MeldatroConstants.CassetteStates.Well2;
            return false;
        }

        /// <summary>
        /// The forward variant is the one the measurement uses.
        /// </summary>
        private bool UeyeGoToWell1()
        {
            return UeyeGoToWell1(true);
        }

        /// <summary>
        /// Centers the cassette on well 1 under the exposure, gain and resolution left by the
        /// caller; it only starts the stream or grab. Driving forward, it runs GoToWhiteOut from
        /// the current position. Driving backward, it first steps back (long)(34.965 × 30) = 1048
        /// and then passes the direction on. The centering window always spans 300 in the travel
        /// direction, for example 5000 to 4700 when going backward. It returns true on abort, after
        /// TakeMeasurementAborted, and otherwise false with the state set to Well1.
        /// </summary>
        private bool UeyeGoToWell1(bool driveForward)
        {
            double cassetteMicronWellCenterDistance = 34.965 * 30d;

            if (uEyeStreaming)
            {
                MacroCommandCameraStartStreaming();
            }
            else
            {
                MacroCommandGrabImageNoStreaming(true);
            }

            if (!driveForward)
            {
                long cassetteMotionInMicrons = (long)(cassetteMicronWellCenterDistance);
                long newTargetPosition = TheCassette.CurrentAbsoluteMicroPosition - cassetteMotionInMicrons;
                MacroCommandCassetteGoToPosition((int)newTargetPosition);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return true;
                }

            }
            GoToWhiteOut(.92156863f, 10000, driveForward);
            if (abortMacroCommand)
            {
                TakeMeasurementAborted();
                return true;
            }
            GoToWellCenter(
                .92156863f,
                (int)CassetteStepper.CurrentAbsoluteMicroPosition,
                (int)(CassetteStepper.CurrentAbsoluteMicroPosition + (driveForward ? 300 : -300)), driveForward);
            if (abortMacroCommand)
            {
                TakeMeasurementAborted();
                return true;
            }
            TheCassette.State = MeldatroConstants.CassetteStates.Well1;
            return false;
        }

        /// <summary>
        /// Prepares the low-resolution well search and waits for the user to insert a cassette. The
        /// exposure range is read after the switch to low resolution and returned through
        /// tempExposureRangeLow for UeyeGoToWell2. It is assigned before the first return, as an
        /// out parameter must be. The state moves to EjectionTray and then to
        /// WaitForCassetteAndGoToWellCenter while GoToBlackOut searches with the green status LED
        /// lit. It returns true on abort, after TakeMeasurementAborted.
        /// </summary>
        private bool UeyeFindCassette(UEyeCameraDevice tempUEyeCamera, out DeviceParameterDoubleRange tempExposureRangeLow)
        {
            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.Low);
            tempExposureRangeLow = tempUEyeCamera.GetExposureParameter();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Exposure low res range and value: " + tempExposureRangeLow);

            MacroCommandIlluminationLed(255);

            if (uEyeStreaming)
            {
                MacroCommandCameraStartStreaming();
            }
            else
            {
                MacroCommandGrabImageNoStreaming(true);
            }

            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }
            
            // This is the same clamp as in UeyeGoToWell2, checked against the range just read at
            // low resolution.
            int useMs = Properties.CameraUEyeMasterExposureWellSearchValue * 1000;
            if (useMs > tempExposureRangeLow.Max * 1000.0)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.Warning,
                    "The target exposure value: " + useMs.ToString() +
                    "[us] can not be reached, using the maximum instead: " +
                    ((tempExposureRangeLow.Max * 1000.0)).ToString() + "[us]");
                useMs = (int)(Math.Floor(tempExposureRangeLow.Max * 1000));
            }          
            TheMicroscopeCamera.SetValueParameter(useMs, "Exposure");
            TheMicroscopeCamera.SetValueParameter(Properties.CameraUEyeMasterGainWellSearchValue, "MasterGain");

            SleepAfterGoCassette(false);
            SleepCassette(false);
            SetCassetteZeroLoctaion();
            TheCassette.State = MeldatroConstants.CassetteStates.EjectionTray;

            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }
            TheCassette.State = MeldatroConstants.CassetteStates.WaitForCassetteAndGoToWellCenter;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.UserInsertCassette));
            MacroCommandStatusLedGreen(true);
            // If GoToBlackOut returns false while no abort is pending, it counts as a motion
            // error. MotionError is raised and MacroCommandAbort is started through Async.Do
            // instead of being called inline. After the 1 s wait, the check below returns true
            // only if abortMacroCommand is set by then.
            bool foundBlack = GoToBlackOut(.92156863f, 10000);
            MacroCommandStatusLedGreen(false);
            if (!foundBlack && !abortMacroCommand)
            {
                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.MotionError));
                Async.Do(new Dlg(delegate() { MacroCommandAbort(); }));
                MacroCommandWait(1000);
            }
            if (abortMacroCommand) { TakeMeasurementAborted(); return true; }
            // CassetteDetected is raised only after a successful black-edge search with no abort
            // pending.
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CassetteDetected));

            return false;
        }

        /// <summary>
        /// This is the shared abort exit for the measurement, and it clears busyWithMainTask and
        /// executingApiCommand. UserAbortProcedure is raised only while abortMacroCommand is set,
        /// which holds at each call in this file because every one is guarded by that flag.
        /// </summary>
        private void TakeMeasurementAborted()
        {
            MessageHandler.Instance.RaiseMessage(
                MessageHandler.MessageEventTypes.Debug,
                "MacroCommandTakeMeasurementHardwareVxAsync() got aborted.");
            busyWithMainTask = false;
            executingApiCommand = false;
            if (abortMacroCommand)
            {
                OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.UserAbortProcedure));
            }

        }
        #endregion Main Macro Command

        #region Calibration Macro Commands
        /// <summary>
        /// Runs a fixed exposure routine at full LED: manual exposure 1, then 12 s of auto
        /// exposure, then manual values −5 and −6. Each step is followed by a wait, for 22 s in
        /// total. It never checks abortMacroCommand, so an abort takes effect only after it
        /// returns.
        /// </summary>
        private void CalibrateNewCameraExposure()
        {
            MacroCommandIlluminationLed(255);
            MacroCommandWait(2000);
            TheMicroscopeCamera.SetAutoParameter(false, "Exposure");
            TheMicroscopeCamera.SetValueParameter(1, "Exposure");
            MacroCommandWait(2000);
            TheMicroscopeCamera.SetAutoParameter(true, "Exposure");
            MacroCommandWait(12000);
            TheMicroscopeCamera.SetAutoParameter(false, "Exposure");
            MacroCommandWait(2000);
            TheMicroscopeCamera.SetValueParameter(-5, "Exposure");
            MacroCommandWait(2000);
            TheMicroscopeCamera.SetValueParameter(-6, "Exposure");
            MacroCommandWait(2000);
        }

        /// <summary>
        /// These wrappers only queue the command with ReenteranceMode.Queue and return at once.
        /// Unlike the measurement, they neither wait for the delegate to start nor cancel it.
        /// </summary>
        private void MacroCommandCalibrateSystemHardwareV1Async()
        {
            Async.Do(new Dlg(delegate()
            {
                CalibrateSystemHardwareV1Command();
            }), ReenteranceMode.Queue);
        }
        private void MacroCommandCalibrateSystemHardwareV2Async()
        {
            Async.Do(new Dlg(delegate()
            {
                CalibrateSystemHardwareV2Command();
            }), ReenteranceMode.Queue);
        }
        private void MacroCommandCalibrateSystemHardwareV3Async()
        {
            Async.Do(new Dlg(delegate()
            {
                CalibrateSystemHardwareV3Command();
            }), ReenteranceMode.Queue);
        }
        private void MacroCommandCaptureHotPixelImageV2CommandAsync()
        {
            Async.Do(new Dlg(delegate()
            {
                CaptureHotPixelImageV2Command();
            }), ReenteranceMode.Queue);
        }

        /// <summary>
        /// Calibrates using fixed step positions from GlobalSettings. After homing the camera twice
        /// and cycling the exposure (manual 1, 2 s of auto, manual −2), it waits for the cassette
        /// with the green LED lit. It centers on both wells and runs the two camera passes only
        /// when the cassette reaches EjectionTray with no abort pending. Otherwise all four results
        /// stay null, which marks the run Failed. In both cases it restores the settings and raises
        /// the finished event.
        /// </summary>
        private void CalibrateSystemHardwareV1Command()
        {
            Calibrating = true;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandCalibrateSystem) { Properties = this.Properties});
            TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
            TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;
            CalibartionResults calibrationResults = new CalibartionResults();

            MacroCommandIlluminationLed(GlobalSettings.GetSettings().CalibrationIllumination.Value);
            TheMicroscopeCamera.SetAutoParameter(Properties.CameraExposureAuto, "Exposure");
            TheMicroscopeCamera.SetValueParameter(Properties.CameraExposureValue, "Exposure");
            MacroCommandCameraHome();
            MacroCommandCameraHome();
            MacroCommandCameraStartStreaming();
            MacroCommandWait(2000);
            TheMicroscopeCamera.SetAutoParameter(false, "Exposure");
            TheMicroscopeCamera.SetValueParameter(1, "Exposure");
            MacroCommandWait(2000);            
            TheMicroscopeCamera.SetAutoParameter(true, "Exposure");
            MacroCommandWait(2000);            
            TheMicroscopeCamera.SetAutoParameter(false, "Exposure");
            TheMicroscopeCamera.SetValueParameter(-2, "Exposure");


            MacroCommandStatusLedGreen(true);
            MacroCommandCassetteWaitForCassetteAndHome();
            MacroCommandStatusLedGreen(false);

            if (TheCassette.State == MeldatroConstants.CassetteStates.EjectionTray && !abortMacroCommand)
            {
                MacroCommandCassetteGoToPosition(GlobalSettings.GetSettings().CalibrationStepsWell1.Value);
                // Well 1 is searched from CalibrationStepsWell1 up to 300 short of
                // CalibrationStepsWell2. Well 2 is then searched from its own step setting up to
                // 4400.
                CalibrationResult well1Result = GoToWellCenter(
                    .92156863f, // 235 / 255
                    GlobalSettings.GetSettings().CalibrationStepsWell1.Value,
                    GlobalSettings.GetSettings().CalibrationStepsWell2.Value - 300);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CalibrationResult for Well1: " + well1Result);
                calibrationResults.Well1Res = well1Result;
                MacroCommandWait(2000);
                MacroCommandCassetteGoToPosition(GlobalSettings.GetSettings().CalibrationStepsWell2.Value);
                CalibrationResult well2Result = GoToWellCenter(
                    .92156863f, // 235 / 255
                    GlobalSettings.GetSettings().CalibrationStepsWell2.Value,
                    4400);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CalibrationResult for Well2: " + well2Result);
                calibrationResults.Well2Res = well2Result;
                MacroCommandWait(2000);
                MacroCommandCameraHome();
                // The first camera pass uses 100 as its first argument over 300 to 2000. The
                // bounds from its GetStartEnd feed a second pass that uses 10 as its first
                // argument, with the LED lowered to 3. The second pass's CenterPos is taken from
                // the Steps of the first entry in GetSortedList.
                CalibrationResult cameraResult1 = CameraCalibrate(100, .882352941f, 300, 2000);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CalibrationResult 1 for Camera: " + cameraResult1);
                calibrationResults.CameraRes1 = cameraResult1;
                if (cameraResult1.CenterFound)
                {
                    cameraResult1.CenterFound = true;
                    int[] calibStartEnd = cameraResult1.GetStartEnd();
                    MacroCommandIlluminationLed(3);
                    MacroCommandWait(2000);
                    MacroCommandCameraHome();
                    CalibrationResult cameraResult2 = CameraCalibrate(10, .803921569f, calibStartEnd[0], calibStartEnd[1]);
                    if (cameraResult2.CenterFound)
                    {
                        cameraResult2.CenterPos = cameraResult2.GetSortedList()[0].Steps;
                        cameraResult2.CenterFound = true;
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CalibrationResult 2 for Camera: " + cameraResult2);
                    }
                    else
                    {
                        cameraResult2.CenterFound = false;
                    }
                    calibrationResults.CameraRes2 = cameraResult2;
                }
                else
                {
                    cameraResult1.CenterFound = false;
                }
                MacroCommandWait(2000);
            }
            MacroCommandCassetteEject();
            // The exposure mode and value are restored from Properties, the LED is turned off and
            // streaming stops, whether or not calibration succeeded.
            TheMicroscopeCamera.SetAutoParameter(Properties.CameraExposureAuto, "Exposure");
            TheMicroscopeCamera.SetValueParameter(Properties.CameraExposureValue, "Exposure");
            MacroCommandIlluminationLed(0);
            MacroCommandCameraStopStreaming();
            // The results are published before Failed is computed, and the finished event comes
            // after that, so listeners see the final Failed value. Example: if the cassette never
            // reached EjectionTray, all four results are null and Failed is set.
            theCalibrationResults = calibrationResults;
            if (!(theCalibrationResults.Well1Res != null &&
                theCalibrationResults.Well1Res.CenterFound &&
                theCalibrationResults.Well2Res != null &&
                theCalibrationResults.Well2Res.CenterFound &&
                theCalibrationResults.CameraRes1 != null &&
                theCalibrationResults.CameraRes1.CenterFound &&
                theCalibrationResults.CameraRes2 != null &&
                theCalibrationResults.CameraRes2.CenterFound))
            {
                theCalibrationResults.Failed = true;
            } 
            Calibrating = false;
            executingApiCommand = false;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCalibrateSystem) { Properties = this.Properties });
        }


        /// <summary>
        /// Same as V1, but the cassette is found by the dark-then-bright search instead of fixed
        /// well step positions. Only the camera results decide success. An early abort turns the
        /// LED off, stops streaming and clears the calibrating flags, without raising the finished event.
        /// </summary>
        private void CalibrateSystemHardwareV2Command()
        {
            Calibrating = true;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandCalibrateSystem) { Properties = this.Properties });
            TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
            TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;
            CalibartionResults calibrationResults = new CalibartionResults();

            // The camera is homed and switched to low resolution before the first exposure routine
            // runs with streaming on.
            MacroCommandCameraHome();

            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.Low);
            MacroCommandWait(2000);
            MacroCommandCameraStartStreaming(); 
            CalibrateNewCameraExposure();
            if (abortMacroCommand) { CalibrationAborted(); return; }
            // After the routine ends at −6, the exposure is set to −1 for the cassette search.
            TheMicroscopeCamera.SetValueParameter(-1, "Exposure");
            MacroCommandWait(2000);

                        
            SleepAfterGoCassette(false);
            SleepCassette(false);
            SetCassetteZeroLoctaion();
            TheCassette.State = MeldatroConstants.CassetteStates.EjectionTray;
            MacroCommandCameraHome();
            if (abortMacroCommand) { CalibrationAborted(); return; }

            TheCassette.State = MeldatroConstants.CassetteStates.WaitForCassetteAndGoToWellCenter;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.UserInsertCassette));
            MacroCommandStatusLedGreen(true);
            bool foundBlack = GoToBlackOut(.92156863f, 10000);
            MacroCommandStatusLedGreen(false);
            // Unlike the measurement, a missed black edge here only sets abortMacroCommand. The
            // next check then leaves through CalibrationAborted without raising MotionError.
            if (!foundBlack)
            {
                abortMacroCommand = true;
            }
            if (abortMacroCommand) { CalibrationAborted(); return; }
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CassetteDetected));
            GoToWhiteOut(.92156863f, 10000);
            if (abortMacroCommand) { CalibrationAborted(); return; }
            // The well center result is not stored. The state becomes Well1 only after centering
            // finishes without an abort.
            GoToWellCenter(
                .92156863f,
                (int)CassetteStepper.CurrentAbsoluteMicroPosition,
                (int)(CassetteStepper.CurrentAbsoluteMicroPosition + 300));
            if (abortMacroCommand) { CalibrationAborted(); return; }
            TheCassette.State = MeldatroConstants.CassetteStates.Well1;
  
            // Switches to high resolution and repeats the exposure routine, again without abort
            // checks, before the camera passes.
            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.High);

            MacroCommandCameraStartStreaming();
            MacroCommandWait(2000);
            CalibrateNewCameraExposure();

            MacroCommandIlluminationLed(Properties.IlluminationValue);
            MacroCommandCameraHome();
            MacroCommandCameraHome();
            MacroCommandWait(2000);
            // Both V2 passes use LED 120, while V1 drops to 3 for its second pass. The first pass
            // here scans 200 to 1200.
            int calibrationLed = 120;
            MacroCommandIlluminationLed(calibrationLed);
            MacroCommandCameraHome();
            CalibrationResult cameraResult1 = CameraCalibrate(100, .882352941f, 200, 1200);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CalibrationResult 1 for Camera: " + cameraResult1);
            calibrationResults.CameraRes1 = cameraResult1;
            if (cameraResult1.CenterFound)
            {
                cameraResult1.CenterFound = true;
                int[] calibStartEnd = cameraResult1.GetStartEnd();
                MacroCommandIlluminationLed(calibrationLed);
                MacroCommandWait(2000);
                MacroCommandCameraHome();
                CalibrationResult cameraResult2 = CameraCalibrate(10, .803921569f, calibStartEnd[0], calibStartEnd[1]);
                if (cameraResult2.CenterFound)
                {
                    cameraResult2.CenterPos = cameraResult2.GetSortedList()[0].Steps;
                    cameraResult2.CenterFound = true;
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CalibrationResult 2 for Camera: " + cameraResult2);
                }
                else
                {
                    cameraResult2.CenterFound = false;
                }
                calibrationResults.CameraRes2 = cameraResult2;
            }
            else
            {
                cameraResult1.CenterFound = false;
            }
            MacroCommandWait(2000);

            MacroCommandCassetteEject();
            TheMicroscopeCamera.SetAutoParameter(Properties.CameraExposureAuto, "Exposure");
            TheMicroscopeCamera.SetValueParameter(Properties.CameraExposureValue, "Exposure");
            MacroCommandIlluminationLed(0);
            MacroCommandCameraStopStreaming();
            theCalibrationResults = calibrationResults;
            
            // CameraRes1 is always assigned before this check, so only CameraRes2 needs the null
            // test. The well centering plays no part in Failed.
            if (!( theCalibrationResults.CameraRes1.CenterFound &&
                theCalibrationResults.CameraRes2 != null &&
                theCalibrationResults.CameraRes2.CenterFound))
            {
                theCalibrationResults.Failed = true;
            } 
            Calibrating = false;
            executingApiCommand = false;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCalibrateSystem) { Properties = this.Properties });
        }

        /// <summary>
        /// abortMacroCommand is left as it is, and the cassette is neither ejected nor is the
        /// exposure restored from Properties.
        /// </summary>
        private void CalibrationAborted()
        {
            MacroCommandIlluminationLed(0);
            MacroCommandCameraStopStreaming();
            Calibrating = false;
            executingApiCommand = false;
        }

        #endregion Calibration Macro Commands
    }
}
