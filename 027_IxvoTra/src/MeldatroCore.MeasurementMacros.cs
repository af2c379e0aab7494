/*
 * Runs the instrument's measurement sequences: cassette and camera moves, waits, illumination
 * changes and image captures, built from MacroCommand objects or from helper calls on this partial
 * class. Each measurement routine hands its whole sequence to ElbeRen.Async.Async.Do in
 * SkipExisting mode, so a request made while one is running is not queued; most callers then log
 * an error and call CancelOrAbort on the task. Inside a sequence, the shared abortMacroCommand
 * flag is polled after nearly every step, and a set flag ends the run through
 * TakeMeasurementAborted. A completed run raises a started event, sets busyWithMainTask, and
 * finishes by switching off the status LED, clearing busyWithMainTask and executingApiCommand, and
 * raising the finished event.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace IxvoTra
{
    public partial class MeldatroCore
    {
        #region Macro Commands

        /// <summary>
        /// Wraps a single camera move to an absolute position in a macro and runs it through
        /// RunMacroCommand; CycleCameraHeight calls it for each up and down stroke.
        /// </summary>
        private void MacroCommandCameraGoToPosition(int anAbsPosition)
        {
            IxvoTra.Commands.MacroCommand macroCommand = IxvoTra.Commands.MacroCommand.GetMacroCameraGoToPosition(this, anAbsPosition);
            RunMacroCommand(macroCommand);
        }

        /// <summary>
        /// The well-move and eject wrappers all work the same way: the MacroCommand factory builds
        /// the command list for this core, and RunMacroCommand executes it.
        /// </summary>
        private void MacroCommandCassetteGoToWell1()
        {
            IxvoTra.Commands.MacroCommand macroCommand = IxvoTra.Commands.MacroCommand.GetMacroCassetteGoWell1(this);
            RunMacroCommand(macroCommand);
        }

        private void MacroCommandCassetteGoToWell2()
        {
            IxvoTra.Commands.MacroCommand macroCommand = IxvoTra.Commands.MacroCommand.GetMacroCassetteGoWell2(this);
            RunMacroCommand(macroCommand);
        }

        private void MacroCommandCassetteEject()
        {
            IxvoTra.Commands.MacroCommand macroCommand = IxvoTra.Commands.MacroCommand.GetMacroCassetteEject(this);
            RunMacroCommand(macroCommand);
        }

        /// <summary>
        /// The argument is in milliseconds. The measurement routines convert second-based settings
        /// by multiplying by 1000, so a setting of 30 becomes 30000.
        /// </summary>
        private void MacroCommandWait(int aMilliSeconds)
        {
            IxvoTra.Commands.MacroCommand macroCommand = IxvoTra.Commands.MacroCommand.GetMacroWait(this, aMilliSeconds);
            RunMacroCommand(macroCommand);
        }

        /// <summary>
        /// Hardware V1 sequence: home the cassette once it is inserted, move to well 1, home the
        /// camera, wait, capture, then move to well 2, wait, capture and eject. Each stage goes on
        /// only when TheCassette.State matches the expected position. If a state check fails,
        /// control skips to the common shutdown at the end, which still clears the busy flags and
        /// raises the finished event.
        /// </summary>
        private void MacroCommandTakeMeasurementHardwareV1Async()
        {
            var task = ElbeRen.Async.Async.Do(() =>
           {
               // Stored in a static on MicroscopeImage at the start of the run, before any
               // hardware step.
               IxvoTra.Camera.MicroscopeImage.TakeMeasurementTime = DateTime.Now;
               OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandTakeMeasurement) { Properties = this.Properties });
               // Resetting to Unknown means the Homed check below passes only if the wait-and-home
               // step sets the state again.
               this.TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Unknown;
               // An abort ends the run here through TakeMeasurementAborted and return. On that
               // path the shutdown steps at the end of this lambda are not reached, so the lights,
               // streaming and flags are left to TakeMeasurementAborted.
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               MacroCommandIlluminationLed(Properties.IlluminationValue);
               // busyWithMainTask is set only after the illumination command and is cleared near
               // the end of the completed path.
               busyWithMainTask = true;
               MacroCommandCameraStartStreaming();
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               // The green status LED is lit only while the code waits for a cassette to be
               // inserted and homed.
               MacroCommandStatusLedGreen(true);
               MacroCommandCassetteWaitForCassetteAndHome();
               MacroCommandStatusLedGreen(false);
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               // Without Homed, the whole nested block is skipped and the run goes straight to
               // shutdown without capturing anything.
               if (TheCassette.State == LanviZa.MeldatroConstants.CassetteStates.Homed)
               {
                   MacroCommandCassetteGoToWell1();
                   if (abortMacroCommand)
                   {
                       TakeMeasurementAborted();
                       return;
                   }
                   MacroCommandCameraHome();
                   if (abortMacroCommand)
                   {
                       TakeMeasurementAborted();
                       return;
                   }
                   if (TheCassette.State == LanviZa.MeldatroConstants.CassetteStates.Well1)
                   {
                       // Two waits come before the first capture: the initial wait and the
                       // after-move wait. Each is framed by started and finished events that carry
                       // the length in milliseconds.
                       OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntInitial) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntInitialSec * 1000 });
                       MacroCommandWait(Properties.WaitTimeBeforeMeasuremntInitialSec * 1000);
                       if (abortMacroCommand)
                       {
                           TakeMeasurementAborted();
                           return;
                       }
                       OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntInitial) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntInitialSec * 1000 });

                       OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });
                       MacroCommandWait(Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000);
                       if (abortMacroCommand)
                       {
                           TakeMeasurementAborted();
                           return;
                       }
                       OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });

                       MacroCommandCameraCaptureImages();
                       if (abortMacroCommand)
                       {
                           TakeMeasurementAborted();
                           return;
                       }
                       // The state is checked again after capture, so any state other than Well1
                       // at this point skips well 2 entirely.
                       if (TheCassette.State == LanviZa.MeldatroConstants.CassetteStates.Well1)
                       {
                           MacroCommandCassetteGoToWell2();
                           if (abortMacroCommand)
                           {
                               TakeMeasurementAborted();
                               return;
                           }
                           if (TheCassette.State == LanviZa.MeldatroConstants.CassetteStates.Well2)
                           {

                               // Well 2 gets only the after-move wait, not the initial one.
                               OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });
                               MacroCommandWait(Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000);
                               if (abortMacroCommand)
                               {
                                   TakeMeasurementAborted();
                                   return;
                               }
                               OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });

                               MacroCommandCameraCaptureImages();
                               if (abortMacroCommand)
                               {
                                   TakeMeasurementAborted();
                                   return;
                               }
                               // Eject runs only when both wells were captured; otherwise the
                               // cassette is left where it stopped.
                               MacroCommandCassetteEject();
                           }
                       }
                   }
               }
               // Shutdown: illumination to 0, status LED off and streaming stopped.
               // busyWithMainTask and executingApiCommand are cleared before the finished event is
               // raised.
               MacroCommandIlluminationLed(0);
               MacroCommandStatusLedGreen(false);
               busyWithMainTask = false;
               MacroCommandCameraStopStreaming();
               executingApiCommand = false;
               OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement) { Properties = this.Properties });
           }, ElbeRen.Async.ReenteranceMode.SkipExisting);
            // With SkipExisting, Do reports SkippingExistingAsync as the task result when it did
            // not start this action. In that case an error and a warning are raised and
            // CancelOrAbort is called on task.
            if (task != null && task.Result == ElbeRen.Async.AsyncAction.SkippingExistingAsync)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error, "MacroCommandTakeMeasurementHardwareV1Async() still active");
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "MacroCommandTakeMeasurementHardwareV1Async() will try and abort.");
                task.CancelOrAbort();
            }
        }

        /// <summary>
        /// Hardware V2 sequence finds the wells from the camera image rather than with fixed well
        /// moves. The cassette's current position is declared zero, then GoToBlackOut, GoToWhiteOut
        /// and GoToWellCenter move the cassette on a low-resolution stream, each with the same
        /// first argument 0.92156863f, and captures run at high resolution. After well 1 the same
        /// search steps repeat to reach well 2, and the cassette is then ejected.
        /// </summary>
        private void MacroCommandTakeMeasurementHardwareV2Async()
        {
            var task = ElbeRen.Async.Async.Do(() =>
            {
                IxvoTra.Camera.MicroscopeImage.TakeMeasurementTime = DateTime.Now;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandTakeMeasurement) { Properties = this.Properties });

                //Phase 0: Everything is off and assumed unknown.
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Unknown;
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandIlluminationLed(Properties.IlluminationValue);
                busyWithMainTask = true;
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // Positioning runs on the low-resolution stream. Exposure is calibrated only once
                // streaming has started.
                MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.Low);
                MacroCommandWait(2000);
                MacroCommandCameraStartStreaming();
                CalibrateNewCameraExposure();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // After calibration, -1 is passed as the Exposure parameter, and 2000 ms pass
                // before the cassette motor settings change.
                TheMicroscopeCamera.SetValueParameter(-1, "Exposure");
                MacroCommandWait(2000);
                // The cassette sleep settings are turned off and SetCassetteZeroLoctaion is
                // called. The state is then forced to Homed without a homing move.
                SleepAfterGoCassette(false);
                SleepCassette(false);
                SetCassetteZeroLoctaion();
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Homed;
                MacroCommandCameraHome();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // From here the state reads MovingToWell1 and the UserInsertCassette event is
                // raised. The green LED stays lit while GoToBlackOut searches, with 10000 as its
                // second argument.
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.MovingToWell1;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.UserInsertCassette));
                MacroCommandStatusLedGreen(true);
                bool blackOutFound = GoToBlackOut(0.92156863f, 10000);
                MacroCommandStatusLedGreen(false);
                // When GoToBlackOut returns false, CassetteNotDetected is raised and
                // MacroCommandAbort is started as a separate async action, followed by a 1000 ms
                // wait before the abort check below. If that check does not see the flag set, the
                // sequence carries on to CassetteDetected.
                if (!blackOutFound)
                {
                    OnMeldatroEventHandler(new LanviZa.MeldatroEventArgs(LanviZa.MeldatroConstants.EventTypes.CassetteNotDetected));
                    ElbeRen.Async.Async.Do(() =>
                    {
                        MacroCommandAbort();
                    });
                    MacroCommandWait(1000);
                }
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CassetteDetected));
                GoToWhiteOut(0.92156863f, 10000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // GoToWellCenter gets a window from the current cassette position to 300 micro
                // steps beyond it. For example, at position 12000 it receives 12000 and 12300; the
                // position is cast to int.
                GoToWellCenter(0.92156863f, (int)CassetteStepper.CurrentAbsoluteMicroPosition, (int)CassetteStepper.CurrentAbsoluteMicroPosition + 300);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // Once centred, the state becomes Well1. The camera then switches to high
                // resolution, restarts streaming, waits 2000 ms and recalibrates exposure before
                // illumination is set back to the configured value for capture.
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Well1;
                MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.High);
                MacroCommandCameraStartStreaming();
                MacroCommandWait(2000);
                CalibrateNewCameraExposure();
                MacroCommandIlluminationLed(Properties.IlluminationValue);

                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntInitial) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntInitialSec * 1000 });
                MacroCommandWait(Properties.WaitTimeBeforeMeasuremntInitialSec * 1000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntInitial) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntInitialSec * 1000 });

                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });
                MacroCommandWait(Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });

                MacroCommandCameraCaptureImages();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }

                // Back to positioning mode for well 2: low resolution, illumination at 255 and
                // exposure -1. The first search used the configured illumination value instead of
                // 255.
                MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.Low);
                MacroCommandIlluminationLed(255);
                MacroCommandCameraStartStreaming();
                TheMicroscopeCamera.SetValueParameter(-1, "Exposure");
                MacroCommandWait(2000);
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.MovingToWell2;
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // Unlike the first search, this result is not used, so only the abort flag decides
                // whether the sequence goes on toward well 2.
                GoToBlackOut(0.92156863f, 10000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                GoToWhiteOut(0.92156863f, 10000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                GoToWellCenter(0.92156863f, (int)CassetteStepper.CurrentAbsoluteMicroPosition, (int)CassetteStepper.CurrentAbsoluteMicroPosition + 300);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // Well 2 repeats the well 1 capture setup, but only the after-move wait is applied
                // before capturing.
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Well2;
                MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.High);
                MacroCommandCameraStartStreaming();
                MacroCommandWait(2000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                CalibrateNewCameraExposure();
                MacroCommandIlluminationLed(Properties.IlluminationValue);

                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });
                MacroCommandWait(Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitTimeBeforeMeasuremntAfterMove) { WaitTimeMs = Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000 });

                MacroCommandCameraCaptureImages();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                // V2 ejects after the well 2 capture with no state check; the shutdown that
                // follows matches V1.
                MacroCommandCassetteEject();

                MacroCommandIlluminationLed(0);
                MacroCommandStatusLedGreen(false);
                busyWithMainTask = false;
                MacroCommandCameraStopStreaming();
                executingApiCommand = false;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement) { Properties = this.Properties });
            }, ElbeRen.Async.ReenteranceMode.SkipExisting);
            if (task != null && task.Result == ElbeRen.Async.AsyncAction.SkippingExistingAsync)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error, "MacroCommandTakeMeasurementHardwareV2Async() still active");
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "MacroCommandTakeMeasurementHardwareV2Async() will try and abort.");
                task.CancelOrAbort();
            }
        }

        /// <summary>
        /// Moves the camera back and forth between two heights for the whole duration, or parks it
        /// at one position for that time. Both heights come from the configured manual focus
        /// heights, widened by 100 on each side and measured back from the camera offset stored in
        /// the EEPROM config.
        /// </summary>
        public void CycleCameraHeight(double intervalMinutes, int repeatCount, bool fixedPosition, int position)
        {
            // This is the total duration, not a per-cycle interval. For example, 0.5 minutes with
            // repeatCount 4 gives 2 minutes.
            TimeSpan interval = TimeSpan.FromMinutes(intervalMinutes * repeatCount);

            // Min and Max throw on an empty ManualFocusHeights sequence, so at least one height
            // must be configured.
            var minHeight = properties.ManualFocusHeights.Min();
            var maxHeight = properties.ManualFocusHeights.Max();

            int offset = CurrentInfo.MircoEepromConfig.MicroStepsCameraOffset;
            // Example: offset 5000 and heights from 1000 to 2000 give lowerHeight 5000 - 900 =
            // 4100 and upperHeight 5000 - 2100 = 2900. The "upper" target is therefore the smaller
            // step value.
            int lowerHeight = offset - (minHeight - 100);
            int upperHeight = offset - (maxHeight + 100);

            MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.High);
            // Exposure is CameraUEyeExposureValue multiplied by 1000 and truncated to int, so 2.5
            // becomes 2500.
            TheMicroscopeCamera.SetValueParameter((int)(properties.CameraUEyeExposureValue * 1000), "Exposure");
            MacroCommandCameraStartStreaming();
            // With fixedPosition, the camera moves once and the method waits out the whole
            // duration in a single MacroCommandWait, then returns.
            if (fixedPosition)
            {
                MacroCommandCameraGoToPosition(position);
                MacroCommandWait((int)interval.TotalMilliseconds);
                return;
            }

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // The elapsed time is checked only before each up-and-down pair, so the loop can run
            // up to one pair past the duration.
            while (stopWatch.Elapsed <= interval)
            {
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraGoToPosition(upperHeight);
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraGoToPosition(lowerHeight);
            }
        }

        /// <summary>
        /// Moves the cassette back and forth (left and right) a certain distance (in mm)
        /// </summary>
        /// <param name="movementmm">Movement in mm</param>
        /// <param name="numShakes">The number of shakes</param>
        public void ShakeCassette(double movementmm = 0.1716, int numShakes = 10)
        {
            // An Unknown state is replaced by Well1 before moving; any other state is left
            // unchanged.
            if (TheCassette.State == LanviZa.MeldatroConstants.CassetteStates.Unknown)
            {
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Well1;
            }
            // Converts millimetres to steps with Cassette.CassetteStepsPerMmFactor, truncating
            // toward zero, so a product of 171.6 gives 171. A product below 1 gives 0 steps, and
            // the shakes then move nothing.
            int stepsToMove = (int)(Cassette.CassetteStepsPerMmFactor * movementmm);
            // All forward and backward step commands go into this one macro, so the shakes run in
            // a single RunMacroCommand call. With numShakes of 0 or less, no step commands are
            // added.
            var macroCommand = new IxvoTra.Commands.MacroCommand(this);
            for (int i = 0; i < numShakes; i++)
            {
                // Each forward move is paired with an equal backward move. If every step
                // completes, the cassette ends where it started.
                var shakeForward = Commands.MacroCommand.GetMacroCassetteGoSteps(this, stepsToMove);
                var shakeBack = Commands.MacroCommand.GetMacroCassetteGoSteps(this, -stepsToMove);
                try
                {
                    macroCommand.TheCommands.AddRange(shakeForward.TheCommands);
                    macroCommand.TheCommands.AddRange(shakeBack.TheCommands);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            RunMacroCommand(macroCommand);
        }

        /// <summary>
        /// Takes a sequence of measurements in Well 1, shaking the cassette between them.
        /// </summary>
        /// <param name="movementmm">The horizontal movement in mm of the shaker</param>
        /// <param name="numShakes">The number of shakes</param>
        /// <param name="captureIntervalMinute">Interval between taking measurements</param>
        /// <param name="captureCount">The number of captures to take</param>
        public void MacroCommandWell1ShakeV3Async(double movementmm, int numShakes, double captureIntervalMinute, int captureCount, bool capture, bool fixedPosition, int position, bool captureWell2,
            bool cassetteAlreadyInserted)
        {
            // The whole run executes as one SkipExisting async action. The returned task is kept
            // only in a local, and no skip handling follows the call.
            var task = ElbeRen.Async.Async.Do(() =>
           {
               // The same step constant appears in each V3 routine; multiplied by 6 and truncated,
               // it gives 1258 micro steps.
               double stepsPerMicroMetreFor3531twoPointFivemmStroke = 209.79000000000002;
               // When capture is true, this is the spacing between capture starts. In
               // height-cycling mode, CycleCameraHeight instead multiplies captureIntervalMinute
               // by captureCount to get the total time.
               TimeSpan interval = TimeSpan.FromMinutes(captureIntervalMinute);
               MacroCommandCameraStartStreaming();

               IxvoTra.Camera.MicroscopeImage.TakeMeasurementTime = DateTime.Now;
               OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandTakeMeasurement) { Properties = this.Properties });

               //Phase 0: Everything is off and assumed unknown.
               TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Unknown;
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               // The camera is homed and, when OffsetIsFromHome is false, moved on to the tip
               // before any cassette work.
               MacroCommandCameraHome();
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               if (!properties.OffsetIsFromHome)
               {
                   MacroCommandCameraToTip();
                   if (abortMacroCommand)
                   {
                       TakeMeasurementAborted();
                       return;
                   }
               }
               busyWithMainTask = true;

                // A camera device of another type makes this cast throw. Both locals start from
                // the same GetExposureParameter read: currentExposure is only logged, while
                // exposureRange is replaced by UeyeFindCassette's out value when the cassette has
                // to be found.
                DeviceLib.uEye.UEyeCameraDevice camDevice = (DeviceLib.uEye.UEyeCameraDevice)this.TheMicroscopeCamera.CameraDevice;
               uEyeCamera.DeviceParameterDoubleRange exposureRange = camDevice.GetExposureParameter();
               uEyeCamera.DeviceParameterDoubleRange currentExposure = camDevice.GetExposureParameter();
               // With cassetteAlreadyInserted, the search, offset move, first shake and well 1
               // positioning are all skipped, and the state is set to Well1 directly. No
               // resolution change is made on that path.
               if (cassetteAlreadyInserted)
               {
                   TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Well1;
               } else
               {
                    MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.High);

                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Info, "Exposure low high range and value: " + currentExposure);

                    // A true result from UeyeFindCassette ends the run at once, as with every Ueye
                    // helper call in this file. On that path none of the shutdown steps below run
                    // and no finished event is raised.
                    if (UeyeFindCassette(camDevice, out exposureRange))
                    { return; }

                    // From the position where the cassette was found, it moves a further 1258
                    // micro steps before shaking. For example, if it was found at 40000, it goes
                    // to 41258.
                    long wellGoBackMinus1 = (long)(stepsPerMicroMetreFor3531twoPointFivemmStroke * 6);
                    long cassetteStepperAfterRunAbsoluteMicroStepPosition = TheCassette.CurrentAbsoluteMicroPosition + wellGoBackMinus1;
                    MacroCommandCassetteGoToPosition((int)cassetteStepperAfterRunAbsoluteMicroStepPosition);
                    if (abortMacroCommand)
                    {
                        TakeMeasurementAborted();
                        return;
                    }
                    ShakeCassette(movementmm, numShakes);
                    if (abortMacroCommand)
                    {
                        TakeMeasurementAborted();
                        return;
                    }
                    if (UeyeGoToWell1())
                    { return; }
                }
                if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               // capture chooses between timed image series and camera height cycling. Both use
               // captureCount, which in cycling mode scales the total duration.
               if (capture)
               {
                    CaptureImagesAtInterval(interval, captureCount);
               } else
               {
                    CycleCameraHeight(captureIntervalMinute, captureCount, fixedPosition, position);
               }

               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }

               // A second shake separates the well 1 phase from the optional well 2 phase, and it
               // runs even when well 2 is not visited.
               ShakeCassette(movementmm, numShakes);
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               if (captureWell2)
               {
                   // UeyeGoToWell2 gets the exposure range from the cassette search, or the
                   // initial camera read when the cassette was already inserted.
                   if (UeyeGoToWell2(exposureRange))
                   { return; }

                   if (abortMacroCommand)
                   {
                       TakeMeasurementAborted();
                       return;
                   }

                   if (capture){
                    CaptureImagesAtInterval(interval, captureCount);
                       } 
                    else
                    {
                    CycleCameraHeight(captureIntervalMinute, captureCount, fixedPosition, position);
                    }

               }
               if (abortMacroCommand)
               {
                   TakeMeasurementAborted();
                   return;
               }
               // Eject follows whether or not well 2 was visited. This routine switches off only
               // the status LED and leaves illumination and streaming unchanged.
               MacroCommandCassetteEject();

               MacroCommandStatusLedGreen(false);

               busyWithMainTask = false;
               executingApiCommand = false;
               OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement) { Properties = this.Properties });
           }, ElbeRen.Async.ReenteranceMode.SkipExisting);
        }

        /// <summary>
        /// Takes captureCount image sets spaced by interval, timing each set from its start. After
        /// each capture the camera returns home, and to the tip when OffsetIsFromHome is false,
        /// inside the timed part, so the wait covers only what remains. Example: with an interval
        /// of 5 minutes, a capture plus return of 80 seconds leaves a 220-second wait. No wait
        /// follows the last set, and a captureCount of 0 or less captures nothing.
        /// </summary>
        private void CaptureImagesAtInterval(TimeSpan interval, int captureCount)
        {
            int captured = 0;
            while (captured < captureCount)
            {
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // A true result ends the series without calling TakeMeasurementAborted, and
                // control goes back to the caller's next step.
                if (UeyeCaptureImages(false))
                { return; }
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraHome();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                if (!Properties.OffsetIsFromHome)
                {
                    MacroCommandCameraToTip();
                    if (abortMacroCommand)
                    {
                        TakeMeasurementAborted();
                        return;
                    }
                }
                stopWatch.Stop();
                captured++;

                // If the set took longer than the interval, Subtract gives a negative span, the >
                // 0 test skips the wait and the next set starts at once.
                TimeSpan remainTime = interval.Subtract(stopWatch.Elapsed);
                if (remainTime.TotalMilliseconds > 0 && captured < captureCount)
                {
                    MacroCommandWait((int)remainTime.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Accumulation sequence: find the cassette, move 1258 micro steps further, position on
        /// well 1, let the cassette motor sleep and capture accumulationCaptureCount sets. It then
        /// visits well 2 and returns with UeyeGoToWell1(false) for reaccumulationCaptureCount more
        /// sets before ejecting. Unlike the other V3 routines, the camera always goes to the tip,
        /// whatever OffsetIsFromHome is.
        /// </summary>
        private void MacroCommandGrabImagesAtTimesV3Async(TimeSpan interval, int accumulationCaptureCount, int reaccumulationCaptureCount)
        {
            var task = ElbeRen.Async.Async.Do(() =>
            {
                double stepsPerMicroMetreFor3531twoPointFivemmStroke = 209.79000000000002;
                IxvoTra.Camera.MicroscopeImage.TakeMeasurementTime = DateTime.Now;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandTakeMeasurement) { Properties = this.Properties });

                //Phase 0: Everything is off and assumed unknown.
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Unknown;
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraHome();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraToTip();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.High);
                busyWithMainTask = true;

                DeviceLib.uEye.UEyeCameraDevice camDevice = (DeviceLib.uEye.UEyeCameraDevice)this.TheMicroscopeCamera.CameraDevice;
                uEyeCamera.DeviceParameterDoubleRange exposureRange = camDevice.GetExposureParameter();
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Info, "Exposure low high range and value: " + exposureRange);
                uEyeCamera.DeviceParameterDoubleRange oldExposureRange;
                // The exposure range returned by the search is kept in oldExposureRange and later
                // passed to UeyeGoToWell2; the freshly read exposureRange is only logged.
                if (UeyeFindCassette(camDevice, out oldExposureRange))
                { return; }
                long wellOffset = (long)(stepsPerMicroMetreFor3531twoPointFivemmStroke * 6);
                long theCassetteStepperCollectionAbsoluteMicroStepPosition = TheCassette.CurrentAbsoluteMicroPosition + wellOffset;
                MacroCommandCassetteGoToPosition((int)theCassetteStepperCollectionAbsoluteMicroStepPosition);
                if (UeyeGoToWell1())
                { return; }

                // SleepCassette(true) is called after the cassette is positioned and before each
                // capture series.
                SleepCassette(true);
                CaptureImagesAtInterval(interval, accumulationCaptureCount);

                // Well 2 is only passed through here; no images are captured before the return to
                // well 1.
                if (UeyeGoToWell2(oldExposureRange))
                { return; }

                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }

                if (UeyeGoToWell1(false))
                { return; }
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }

                SleepCassette(true);
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Well2;
                CaptureImagesAtInterval(interval, reaccumulationCaptureCount);

                MacroCommandCassetteEject();

                MacroCommandIlluminationLed(0);
                MacroCommandStatusLedGreen(false);
                busyWithMainTask = false;
                MacroCommandCameraStopStreaming();
                executingApiCommand = false;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement) { Properties = this.Properties });
            }, ElbeRen.Async.ReenteranceMode.SkipExisting);
        }

        /// <summary>
        /// Single measurement in both wells: find the cassette, move 1258 micro steps further,
        /// position on well 1 and capture, re-reference the camera, then position on well 2 and
        /// capture. With loop true, the cassette stays in place instead of being ejected. The
        /// caller blocks until the queued action has started or completed, then checks whether it
        /// was skipped or never entered the lambda.
        /// </summary>
        private void MacroCommandTakeMeasurementHardwareV3Async(bool loop = false)
        {
            // The lambda captures byPassed and sets it to false on entry, so it stays true only if
            // the body never begins. The check after the wait reads it.
            bool byPassed = true;
            var task = ElbeRen.Async.Async.Do(() =>
            {
                double stepsPerMicroMetreFor3531twoPointFivemmStroke = 209.79000000000002;
                byPassed = false;
                IxvoTra.Camera.MicroscopeImage.TakeMeasurementTime = DateTime.Now;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandTakeMeasurement) { Properties = this.Properties });

                //Phase 0: Everything is off and assumed unknown.
                TheCassette.State = LanviZa.MeldatroConstants.CassetteStates.Unknown;
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                MacroCommandCameraHome();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                if (!properties.OffsetIsFromHome)
                {
                    MacroCommandCameraToTip();
                    if (abortMacroCommand)
                    {
                        TakeMeasurementAborted();
                        return;
                    }
                }
                MacroCommandCameraChangeMediaType(IxvoTra.Camera.MicroscopeCamera.CameraResolutions.High);
                busyWithMainTask = true;

                DeviceLib.uEye.UEyeCameraDevice camDevice = (DeviceLib.uEye.UEyeCameraDevice)this.TheMicroscopeCamera.CameraDevice;
                uEyeCamera.DeviceParameterDoubleRange exposureRange = camDevice.GetExposureParameter();
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Info, "Exposure low high range and value: " + exposureRange);
                uEyeCamera.DeviceParameterDoubleRange oldExposureRange;

                if (UeyeFindCassette(camDevice, out oldExposureRange))
                { return; }

                long wellOffset = (long)(stepsPerMicroMetreFor3531twoPointFivemmStroke * 6);
                long theCassetteStepperCollectionAbsoluteMicroStepPosition = TheCassette.CurrentAbsoluteMicroPosition + wellOffset;
                MacroCommandCassetteGoToPosition((int)theCassetteStepperCollectionAbsoluteMicroStepPosition);
                if (UeyeGoToWell1())
                { return; }

                // The well 1 capture passes true to UeyeCaptureImages, and the well 2 capture
                // passes false.
                if (UeyeCaptureImages(true))
                { return; }

                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }

                // The camera is re-referenced between wells the same way as at the start: home,
                // then the tip unless OffsetIsFromHome is set.
                MacroCommandCameraHome();
                if (abortMacroCommand)
                {
                    TakeMeasurementAborted();
                    return;
                }
                if (!properties.OffsetIsFromHome)
                {
                    MacroCommandCameraToTip();
                    if (abortMacroCommand)
                    {
                        TakeMeasurementAborted();
                        return;
                    }
                }


                if (UeyeGoToWell2(oldExposureRange))
                { return; }


                if (UeyeCaptureImages(false))
                { return; }

                // With loop true, the eject is skipped and the cassette stays where the well 2
                // positioning left it.
                if (!loop)
                {
                    MacroCommandCassetteEject();
                }

                MacroCommandIlluminationLed(0);
                MacroCommandStatusLedGreen(false);
                busyWithMainTask = false;
                MacroCommandCameraStopStreaming();
                // Reports the AwakeTimeSpan of both stepper motors as TimeInfo messages before the
                // finished event.
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.TimeInfo, string.Format("RUN TIMER: Cassette Motor Runtime: {0}", CassetteStepper.AwakeTimeSpan.ToString()));
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.TimeInfo, string.Format("RUN TIMER: Camera Motor Runtime: {0}", CameraStepper.AwakeTimeSpan.ToString()));

                executingApiCommand = false;
                OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandTakeMeasurement) { Properties = this.Properties });
            }, ElbeRen.Async.ReenteranceMode.SkipExisting);
            //ensure add of v3 task to task que is completed before returning..
            Thread.Sleep(100);
            // After a fixed 100 ms, the loop sleeps in steps of preQueCommandWait until the task
            // reports started or completed. The skip result and byPassed are read only after that
            // point.
            while (!task.IsStarted && !task.IsCompleted)
            {
                Thread.Sleep(MeldatroCore.preQueCommandWait);
            }
            if (task != null && task.Result == ElbeRen.Async.AsyncAction.SkippingExistingAsync)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error, "MacroCommandTakeMeasurementHardwareV3Async() still active.");
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "MacroCommandTakeMeasurementHardwareV3Async() will try and abort.");
                task.CancelOrAbort();
            }
            // If byPassed is still true after the wait, the lambda body did not run. An error is
            // logged and, when a task object exists, CancelOrAbort is called on it.
            if (byPassed)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Error, "MacroCommandTakeMeasurementHardwareV3Async() has been bypassed.");
                if (task != null)
                {
                    ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Warning, "MacroCommandTakeMeasurementHardwareV3Async() will try and abort.");
                    task.CancelOrAbort();
                }
            }
        }

        #endregion Macro Commands
    }
}
