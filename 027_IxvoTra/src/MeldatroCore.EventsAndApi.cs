/*
 * Links the core's event plumbing to its public device operations. The public entry points check
 * readiness and busy flags, set executingApiCommand, and choose a hardware-specific macro routine
 * by hardware version and camera type. Macros run through RunMacroCommand, which queues each
 * command and then blocks on macroCommandFinishedWait until MeldatroCoreEventHandler sees
 * FinishedCommand and signals it. The same handler turns macro start and finish events into
 * cassette and camera-drive states, steps the stepper models on IO readings, saves a flagged
 * camera frame and applies micro info. An abort sets abortMacroCommand and cancels pending sleeps
 * and cassette waits, so the running macro breaks into a power-off sequence. Close uses that
 * abort, waits for it, then shuts down the command buffer, main thread, micro link and temporary
 * images in order.
 */
namespace IxvoTra
{
    #region Using directives

    using System;
    using System.Drawing;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.Remoting.Messaging;
    using System.Text;
    using System.Threading;

    using ElbeRen;
    using IxvoTra.Camera;
    using IxvoTra.Commands;
    using IxvoTra.Micro;
    using LanviZa;
    using ElbeRen.Extentions;
    using ElbeRen.Async;
    using DeviceLib;
    using LanviZa.Extentions;
    #endregion

    public partial class MeldatroCore : IDisposable
    {
        #region Events
        /// <summary>
        /// Event from the MeldatroCore to the LanviZa. Implemented as per ImbadaApi (so as not to clash with ImbadaXXX use of the names)
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="args">The event arguments</param>
        public delegate void MeldatroCoreEventHandlerDel(object sender, MeldatroCoreEventArgs args);
        /// <summary>
        /// Each subscription first removes the handler and then adds it, so subscribing one
        /// delegate twice still leaves a single entry that runs once per raise. Both accessors take
        /// eventLock, so concurrent subscribers cannot lose each other's updates to
        /// meldatroCoreEventHandlerDel.
        /// </summary>
        public event MeldatroCoreEventHandlerDel TheMeldatroCoreEventHandler
        {
            add
            {
                lock (this.eventLock)
                {
                    this.meldatroCoreEventHandlerDel -= value;
                    this.meldatroCoreEventHandlerDel += value;
                }
            }

            remove
            {
                lock (this.eventLock)
                {
                    this.meldatroCoreEventHandlerDel -= value;
                }
            }
        }
        /// <summary>
        /// Raises the core event synchronously on the calling thread. The field is copied to a
        /// local first, so a handler removed on another thread between the null check and the call
        /// cannot leave a null delegate to invoke. Every handler runs before this returns, so
        /// callers such as RunMacroCommand wait for them.
        /// </summary>
        internal void OnMeldatroCoreEventHandler(MeldatroCoreEventArgs args)
        {
            MeldatroCoreEventHandlerDel meldatroCoreEventHandler = this.meldatroCoreEventHandlerDel;
            if (meldatroCoreEventHandler != null)
            {
                meldatroCoreEventHandler(this, args);
            }
        }
        /// <summary>
        /// Uses the same remove-then-add rule as the core event, guarded by its own eventLockApi so
        /// the two events never contend for one lock.
        /// </summary>
        internal event MeldatroConstants.MeldatroEventHandler TheMeldatroEventHandler
        {
            add
            {
                lock (this.eventLockApi)
                {
                    this.meldatroEventHandler -= value;
                    this.meldatroEventHandler += value;
                }
            }

            remove
            {
                lock (this.eventLockApi)
                {
                    this.meldatroEventHandler -= value;
                }
            }
        }

        /// <summary>
        /// Only logs and never unsubscribes anything. When entries remain, it writes one warning
        /// with their count and each target's ToString joined by ", ", for example "[A, B]" for two
        /// subscribers. A null delegate or one with no entries writes nothing.
        /// </summary>
        private void CheckEventHasNoSubscribers(Delegate eventDelegate)
        {
            if (eventDelegate != null && eventDelegate.GetInvocationList().Length != 0)
            {
                int invNbs = eventDelegate.GetInvocationList().Length;
                var sb = new StringBuilder();
                foreach (var invocation in eventDelegate.GetInvocationList())
                {
                    sb.Append((sb.Length > 0 ? ", " : "") + invocation.Target.ToString());
                }

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogWarning, String.Format("Event: {0} still has {1} subscribers, with the following targets [{2}]", eventDelegate.Method.Name, invNbs, sb.ToString()));
            }
        }

        /// <summary>
        /// Uses the same local-copy pattern as OnMeldatroCoreEventHandler for the API-facing event.
        /// MacroCommandAbort reports AbortTaskFinished through this method.
        /// </summary>
        internal void OnMeldatroEventHandler(MeldatroEventArgs args)
        {
            MeldatroConstants.MeldatroEventHandler meldatroEventHandler = this.meldatroEventHandler;
            if (meldatroEventHandler != null)
            {
                meldatroEventHandler(this, args);
            }
        }
        #endregion
        #region Event Management
        /// <summary>
        /// Reacts to the core's own events and keeps the shared flags and drive states in step with
        /// the hardware. It runs on whatever thread raised the event, and its FinishedCommand
        /// branch is what releases RunMacroCommand while that method is blocked in WaitOne.
        /// </summary>
        private void MeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            // The three skipped types arrive per stepper reading or per captured frame and are
            // handled below. Every other event is logged through the args' ToString.
            if (args.EventType != MeldatroCoreEventArgs.EventTypes.IoReadingCamera
                && args.EventType != MeldatroCoreEventArgs.EventTypes.IoReadingCassette
                && args.EventType != MeldatroCoreEventArgs.EventTypes.CameraImageCaptured)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogNetMessage, "MeldatroCore: " + args);
            }

            MacroCommand tempMacroCommand = args.MacroCommand;
            CommandBase tempCommand = args.Command;
            // This stays null when the command is not a ProgramCommand. Only the
            // FinishedWaitingForCassette branch reads it, and it checks for null there.
            ProgramCommand tempProgramCommand = tempCommand as ProgramCommand;

            switch (args.EventType)
            {
                case MeldatroCoreEventArgs.EventTypes.MicroConnected:
                    {
                        // MicroConnected and MicroReady both set setupWait, so anything waiting on
                        // it is released by whichever event comes first.
                        this.setupWait.Set();
                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo:
                    {
                        MicroInfo tempInfo = args.MicroInfo;
                        // ParseMicroInfo ignores a null info, but the arduinoReady step below
                        // still runs.
                        this.ParseMicroInfo(tempInfo);
                        // Only the first info received while arduinoReady is false raises
                        // MicroReady; later info updates the stepper settings without a new ready
                        // event. When this handler is subscribed, MicroReady comes back into it
                        // through OnMeldatroCoreEventHandler and reaches the setupWait branch.
                        if (!this.arduinoReady)
                        {
                            this.arduinoReady = true;
                            this.OnMeldatroCoreEventHandler(
                                new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroReady)
                                    {
                                        MicroInfo = tempInfo
                                    });
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.FinishedCommand:
                    {
                        // The wait is signalled only while a macro runs, so a FinishedCommand that
                        // arrives outside a macro leaves macroCommandFinishedWait untouched.
                        if (this.macroCommandRunning)
                        {
                            this.macroCommandFinishedWait.Set();
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.IoReadingCamera:
                    {
                        // Each camera IO reading advances the camera stepper model by one step. A
                        // cassette reading does the same for the cassette stepper below.
                        this.cameraStepper.Step();
                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.IoReadingCassette:
                    {
                        this.cassetteStepper.Step();
                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.MicroReady:
                    {
                        this.setupWait.Set();
                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.StartedMacroCommand:
                    {
                        // Sets the moving state when a macro starts, and the FinishedMacroCommand
                        // branch sets the end state. CameraGoHome has no finished case, so its
                        // MovingToParkPosition stays until something else changes it. Any other
                        // command type leaves both states as they are.
                        if (tempMacroCommand != null)
                        {
                            switch (tempMacroCommand.theCommand)
                            {
                                case MacroCommand.CommandTypes.CassetteGoWell1:
                                    this.TheCassette.State = MeldatroConstants.CassetteStates.MovingToWell1;
                                    break;
                                case MacroCommand.CommandTypes.CassetteGoWell2:
                                    this.TheCassette.State = MeldatroConstants.CassetteStates.MovingToWell2;
                                    break;
                                case MacroCommand.CommandTypes.EjectCassette:
                                    this.TheCassette.State = MeldatroConstants.CassetteStates.Ejecting;
                                    break;
                                case MacroCommand.CommandTypes.CameraGoHome:
                                    this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.MovingToParkPosition;
                                    break;
                                case MacroCommand.CommandTypes.CameraGoToTip:
                                    this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.MovingToTip;
                                    break;
                            }
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.CameraImageCaptured:
                    {
                        // The flag works once: it is cleared before saving, so only the first
                        // frame captured after it is set gets written. With no camera, the request
                        // is dropped rather than kept pending.
                        if (this.cameraSaveNextImage)
                        {
                            this.cameraSaveNextImage = false;
                            if (this.TheMicroscopeCamera != null)
                            {
                                Bitmap tempImage = this.TheMicroscopeCamera.Image;
                                this.SaveImage(tempImage);
                            }
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.FinishedMacroCommand:
                    {
                        if (tempMacroCommand != null)
                        {
                            switch (tempMacroCommand.theCommand)
                            {
                                #region CassetteGoWell1
                                case MacroCommand.CommandTypes.CassetteGoWell1:
                                {
                                    this.TheCassette.State = MeldatroConstants.CassetteStates.InstrumentWell1;
                                    break;
                                }
                                #endregion
                                #region CassetteGoWell2
                                case MacroCommand.CommandTypes.CassetteGoWell2:
                                {
                                    this.TheCassette.State = MeldatroConstants.CassetteStates.InstrumentWell2;
                                    break;
                                }
                                #endregion
                                #region EjectCassette
                                case MacroCommand.CommandTypes.EjectCassette:
                                {
                                    // After an eject the cassette position is not known, so the
                                    // state goes back to Unknown.
                                    this.TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
                                    break;
                                }
                                #endregion
                                #region CameraGoToTip
                                case MacroCommand.CommandTypes.CameraGoToTip:
                                    this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.AtTip;
                                    break;
                                #endregion
                            }
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.CancelledWaitingForCassette:
                    {
                        // Skipped while abortMacroCommand is already set, which is the same
                        // condition MacroCommandAbort checks before doing anything.
                        if (!this.abortMacroCommand)
                        {
                            this.MacroCommandAbort();
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.FinishedWaitingForCassette:
                    {
                        // Moves the cassette to MovingToHome only when all of these hold: a macro
                        // is running, it is SuckInCassetteThenGoHome, and the event carries a
                        // ProgramCommand that was not cancelled. Any other finished wait leaves
                        // the state unchanged.
                        if (this.macroCommandRunning && this.CurrentlyExecutingMacroCommand != null
                            && this.CurrentlyExecutingMacroCommand.theCommand
                            == MacroCommand.CommandTypes.SuckInCassetteThenGoHome && tempProgramCommand != null
                            && !tempProgramCommand.Cancelled)
                        {
                            this.TheCassette.State = MeldatroConstants.CassetteStates.MovingToHome;
                        }

                        break;
                    }

                case MeldatroCoreEventArgs.EventTypes.FinishedSetIlluminationLed:
                    // Stores the level the micro reports as set, in the same field that
                    // ParseMicroInfo refreshes from MicroInfo.
                    this.illuminationLedvalue = args.LedValue;
                    break;
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// The setter also copies the camera streaming option into uEyeStreaming, so that field
        /// follows the properties only when they are assigned through this setter.
        /// </summary>
        protected internal MeldatroProperties Properties
        {
            get
            {
                return this.properties;
            }

            set
            {
                this.properties = value;
                this.uEyeStreaming = this.properties.CameraUEyeUseStreamingMode;
            }
        }
        #endregion
        /// <summary>
        /// Only delegates to MainThreadStart; Close pairs it with MainThreadStop.
        /// </summary>
        private void Start()
        {
            this.MainThreadStart();
        }
        /// <summary>
        /// Shuts down in this order: camera, running macro, command buffer, main thread, micro
        /// link, ASCII line handling, then the temporary image folder. The abort and the wait loop
        /// come before CloseCommandBuffer, so the macro's power-off commands can still be queued
        /// and completed.
        /// </summary>
        public void Close()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "*************************************");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "Closing MexisisCore");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "*************************************");
            if (this.TheMicroscopeCamera != null)
            {
                this.TheMicroscopeCamera.Close();
                // Cleared so the image-save branch in the event handler no longer reads from a
                // closed camera.
                this.TheMicroscopeCamera = null;
            }

            // An abort is attempted only after the micro has reported in, and MacroCommandAbort
            // also requires the micro to be connected.
            if (this.arduinoReady)
            {
                // stop any running macro command.
                this.MacroCommandAbort();
            }

            Thread.Sleep(100);
            // Polls every 100 ms for the macro to stop, for at most preQueCommandWait polls. For
            // example, a limit of 20 gives about 2 s before the timeout warning.
            int count = 0;
            while (this.macroCommandRunning && count < preQueCommandWait)
            {
                Thread.Sleep(100);
                count++;
            }

            // The timeout is only logged and nothing is thrown, so shutdown goes on even if the
            // macro flag is still set.
            if (count >= preQueCommandWait)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.LogWarning,
                    "MexisisCore.Close(): MacroCommandAbort() timedout");
            }

            Thread.Sleep(100);
            this.CloseCommandBuffer();
            this.MainThreadStop();
            Thread.Sleep(500);

            this.theMicro.Close();
            this.asciiLines.Stop();
            this.asciiLines.Clear();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "Deleting Temporary Images");
            // Deletes the temporary sample image folder and everything in it. The existence check
            // means a folder that was never created is skipped rather than raising an exception
            // here.
            if (Directory.Exists(this.sampleImagesTempLocation))
            {
                Directory.Delete(this.sampleImagesTempLocation, true);
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "*************************************");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "Closed MexisisCore");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "*************************************");
        }
        /// <summary>
        /// Copies the micro's reported step delays and sleep settings into the two stepper models
        /// and stores the illumination level. A null info changes nothing.
        /// </summary>
        private void ParseMicroInfo(MicroInfo tempInfo)
        {
            if (tempInfo != null)
            {
                this.cameraStepper.StepDelayUs = tempInfo.LinActStepDelayUs;
                this.cameraStepper.SleepAfterGo = tempInfo.linActSleepAfterGo;
                this.cameraStepper.Sleeping = tempInfo.linActSleeping;
                this.cassetteStepper.StepDelayUs = tempInfo.StepperStepDelayUs;
                this.cassetteStepper.SleepAfterGo = tempInfo.stepperSleepAfterGo;
                this.cassetteStepper.Sleeping = tempInfo.stepperSleeping;
                this.illuminationLedvalue = tempInfo.IllLed;

                // EasyDriverPowerChanged is raised only when the reported power differs from the
                // stored value. Repeated info with the same power raises nothing, and the first
                // report that differs from the field's starting value raises it once.
                if (this.easyDriverPower != tempInfo.LinActPower)
                {
                    this.easyDriverPower = tempInfo.LinActPower;
                    this.OnMeldatroCoreEventHandler(
                                new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.EasyDriverPowerChanged)
                                    {
                                        EasyDriverPower = this.easyDriverPower
                                    });
                }
            }
        }
        #region Public Functions
        /// <summary>
        /// Does the measurement. 
        /// After the measurement the system is cleaned up with CleanSecondary and the sample removed with CleanRemoveSample
        /// </summary>
        /// <param name="loop"></param>
        public void TakeMeasurement(bool loop = false)
        {
            // Both steppers' awake timers are reset on every call, including calls refused by the
            // checks below.
            this.CameraStepper.ResetAwakeTimer();
            this.CassetteStepper.ResetAwakeTimer();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "MexisisCore: TakeMeasurement()");
            // Each unmet precondition is posted to the main window separately, so all of them
            // appear, and then a single ErrorDeviceNotReadyForTakeMeasurement event is raised.
            if (!this.arduinoReady)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.MainWindowUpdate,
                    "MexisisCore: arduinoReady = false");
            }

            if (!this.TheMicroscopeCamera.CameraReady)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.MainWindowUpdate,
                    "MexisisCore: TheMicroscopeCamera.CameraReady = false");
            }

            if (!this.DeviceInitialized)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.MainWindowUpdate,
                    "MexisisCore: DeviceInitialized = false, TakeMeasurement() was called before the initialization finished.");
            }

            if ((!this.arduinoReady) || (!this.TheMicroscopeCamera.CameraReady) || !this.DeviceInitialized)
            {
                this.OnMeldatroCoreEventHandler(
                    new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ErrorDeviceNotReadyForTakeMeasurement));
                return;
            }

            // This busy check only posts a message; the measurement still goes ahead.
            if (this.busyWithMainTask || this.executingApiCommand)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MainWindowUpdate, "MexisisCore: Still busy with another command. busyWithMainTask: " + this.busyWithMainTask.ToString() + " executingApiCommand: " + this.executingApiCommand.ToString());
            }

            // Clearing abortMacroCommand is required because RunMacroCommand skips every macro
            // while the flag is still set from an earlier abort.
            this.abortMacroCommand = false;
            this.executingApiCommand = true;
            // Hardware version one and Unknown both use the V1 routine. Any other version chooses
            // its routine by camera type.
            if (this.hardwareVersion == HardwareVersions.VersionOne || this.hardwareVersion == HardwareVersions.Unknown)
            {
                this.MacroCommandTakeMeasurementHardwareV1Async();
            }
            else
            {
                switch (this.TheMicroscopeCamera.CameraType)
                {
                    case MicroscopeCamera.CameraTypes.UEyeUi1480LeC:
                    case MicroscopeCamera.CameraTypes.UEyeUi1225LeCSighting:
                        {
                            this.MacroCommandTakeMeasurementHardwareV2Async();
                            break;
                        }

                    case MicroscopeCamera.CameraTypes.UEyeUi149xLeC:
                        {
                            this.MacroCommandTakeMeasurementHardwareV3Async(loop);
                            break;
                        }

                    default:
                        {
                            // An unrecognised camera type gets only this message, and no
                            // measurement routine starts.
                            MessageHandler.Instance.RaiseMessage(
                                MessageHandler.MessageEventTypes.MainWindowUpdate,
                                "MexisisCore: Could not find the correct camera for this hardware version.");
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Does the measurement. 
        /// Measurements are taken at a set interval / multiple of intervals and post euilibrium.
        /// After the measurement the system is cleaned up with CleanSecondary and the sample removed with CleanRemoveSample
        /// </summary>
        public void GrabImagesAtTimes(TimeSpan interval, int accumulationCaptureCount, int reaccumulationCaptureCount)
        {
            // Runs the same readiness checks and raises the same error event as TakeMeasurement,
            // with the same message text.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "MexisisCore: GrabImagesAtTimes()");
            if (!this.arduinoReady)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.MainWindowUpdate,
                    "MexisisCore: arduinoReady = false");
            }

            if (!this.TheMicroscopeCamera.CameraReady)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.MainWindowUpdate,
                    "MexisisCore: TheMicroscopeCamera.CameraReady = false");
            }

            if (!this.DeviceInitialized)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.MainWindowUpdate,
                    "MexisisCore: DeviceInitialized = false, TakeMeasurement() was called before the initialization finished.");
            }

            if ((!this.arduinoReady) || (!this.TheMicroscopeCamera.CameraReady) || !this.DeviceInitialized)
            {
                this.OnMeldatroCoreEventHandler(
                    new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ErrorDeviceNotReadyForTakeMeasurement));
                return;
            }

            if (this.busyWithMainTask || this.executingApiCommand)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MainWindowUpdate, "MexisisCore: Still busy with another command. busyWithMainTask: " + this.busyWithMainTask.ToString() + " executingApiCommand: " + this.executingApiCommand.ToString());
            }

            this.abortMacroCommand = false;
            // The earlier value is kept so it can be restored where no routine starts. Only the
            // 149x camera type, on a hardware version other than one or Unknown, starts the timed
            // capture.
            bool wasExecutingApiCommand = this.executingApiCommand;
            this.executingApiCommand = true;
            if (this.hardwareVersion != HardwareVersions.VersionOne && this.hardwareVersion != HardwareVersions.Unknown)
            {
                switch (this.TheMicroscopeCamera.CameraType)
                {
                    case MicroscopeCamera.CameraTypes.UEyeUi1480LeC:
                    case MicroscopeCamera.CameraTypes.UEyeUi1225LeCSighting:
                        {
                            // These camera types have no timed-capture routine, so
                            // executingApiCommand is put back to the value it had on entry.
                            this.executingApiCommand = wasExecutingApiCommand;
                            break;
                        }

                    case MicroscopeCamera.CameraTypes.UEyeUi149xLeC:
                        {
                            this.MacroCommandGrabImagesAtTimesV3Async(interval, accumulationCaptureCount, reaccumulationCaptureCount);
                            break;
                        }

                    default:
                        {
                            MessageHandler.Instance.RaiseMessage(
                                MessageHandler.MessageEventTypes.MainWindowUpdate,
                                "MexisisCore: Could not find the correct camera for this hardware version.");
                            break;
                        }
                }
            }
            else
            {
                this.executingApiCommand = wasExecutingApiCommand;
            }
        }

        /// <summary>
        /// Ejects the cassette.
        /// </summary>
        public void EjectCassette()
        {
            // Unlike TakeMeasurement, this method refuses outright while another API command runs
            // and only logs a warning.
            if (this.executingApiCommand)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.LogWarning,
                    "MexisisCore.EjectCassette(): busy executing other command.");
                return;
            }

            // not active command so ok to continue
            this.abortMacroCommand = false;
            this.executingApiCommand = true;
            this.MacroCommandCassetteEjectAsync();
        }

        /// <summary>
        /// Does the calibration.
        /// </summary>
        public void CalibrateSystem()
        {
            // Follows the same refusal rule as EjectCassette. Calibration is then dispatched with
            // the same version and camera-type split as TakeMeasurement.
            if (this.executingApiCommand)
            {
                MessageHandler.Instance.RaiseMessage(
                    MessageHandler.MessageEventTypes.LogWarning,
                    "MexisisCore.CalibrateSystem(): busy executing other command.");
                return;
            }

            // not active command so ok to continue
            this.abortMacroCommand = false;
            this.executingApiCommand = true;

            if (this.hardwareVersion == HardwareVersions.VersionOne || this.hardwareVersion == HardwareVersions.Unknown)
            {
                this.MacroCommandCalibrateSystemHardwareV1Async();
            }
            else
            {
                switch (this.TheMicroscopeCamera.CameraType)
                {
                    case MicroscopeCamera.CameraTypes.UEyeUi1225LeCSighting:
                    case MicroscopeCamera.CameraTypes.UEyeUi1480LeC:
                        {
                            this.MacroCommandCalibrateSystemHardwareV2Async();
                            break;
                        }

                    case MicroscopeCamera.CameraTypes.UEyeUi149xLeC:
                        {
                            this.MacroCommandCalibrateSystemHardwareV3Async();
                            break;
                        }

                    default:
                        {
                            MessageHandler.Instance.RaiseMessage(
                                MessageHandler.MessageEventTypes.MainWindowUpdate,
                                "MexisisCore: Could not find the correct camera for this hardware version.");
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Performs the HotPixel image capture.
        /// </summary>
        public void CaptureHotPixelImage()
        {
            // There is no busy check here: both flags are set unconditionally before the capture
            // routine is called.
            this.abortMacroCommand = false;
            this.executingApiCommand = true;

            if (this.hardwareVersion == HardwareVersions.VersionOne || this.hardwareVersion == HardwareVersions.Unknown)
            {
                this.MacroCommandCaptureHotPixelImageV2CommandAsync();
            }
            else
            {
                this.MacroCommandCaptureHotPixelImageV2CommandAsync();
            }
        }

        /// <summary>
        /// Aborts the current command.
        /// </summary>
        public void Abort()
        {
            // Public entry point that simply calls MacroCommandAbort.
            this.MacroCommandAbort();
        }

        #endregion

        #region MacroCommand
        /// <summary>
        /// Runs a macro on the caller's thread and returns only after it ends. For each command it
        /// sleeps preQueCommandWait ms, queues the command with QueCommand, then blocks on
        /// macroCommandFinishedWait until the event handler sees FinishedCommand. A null macro only
        /// posts a message.
        /// </summary>
        private void RunMacroCommand(MacroCommand aMacroCommand)
        {
            if (aMacroCommand != null)
            {
                // While an abort flag is left set, the whole macro is skipped until an API method
                // clears the flag.
                if (this.abortMacroCommand)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogWarning, "RunMacroCommand: Aborting, skipping aMacroCommand: " + aMacroCommand);
                    return;
                }

                // MicroBusy here, and MicroIdle at the end, are raised only when no main task is
                // marked busy.
                if (!this.busyWithMainTask)
                {
                    this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroBusy));
                }

                this.CurrentlyExecutingMacroCommand = aMacroCommand;
                // macroCommandRunning must be true before the first command is queued, because the
                // handler's FinishedCommand branch signals the wait only while it is set.
                this.macroCommandRunning = true;
                this.OnMeldatroCoreEventHandler(
                    new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommand)
                        {
                            MacroCommand = aMacroCommand
                        });

                foreach (CommandBase command in aMacroCommand.TheCommands)
                {
                    // The abort flag is checked between commands, so an abort takes effect once
                    // the current command has finished.
                    if (this.abortMacroCommand)
                    {
                        break;
                    }

                    // Both command kinds take the same sleep, queue and wait path. Commands of any
                    // other type are skipped without waiting.
                    switch (command.CommandType)
                    {
                        case CommandBase.CommandTypes.ArduinoCommand:
                            {
                                Thread.Sleep(preQueCommandWait);
                                this.QueCommand(command);
                                this.macroCommandFinishedWait.WaitOne();
                            }

                            break;
                        case CommandBase.CommandTypes.ProgramCommand:
                            {
                                Thread.Sleep(preQueCommandWait);
                                this.QueCommand(command);
                                this.macroCommandFinishedWait.WaitOne();
                            }

                            break;
                    }
                }

                // On abort, the drivers are put to sleep and the LEDs switched off one command at
                // a time, still waiting for each FinishedCommand. macroCommandRunning is still
                // true at this point, which lets those waits be released. The blue LED command is
                // sent for every hardware version except version one, including Unknown.
                if (this.abortMacroCommand)
                {
                    // Power off drivers
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "Powering off things");
                    Thread.Sleep(preQueCommandWait);
                    this.QueCommand(new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SleepCassette, 1));
                    this.macroCommandFinishedWait.WaitOne();

                    Thread.Sleep(preQueCommandWait);
                    this.QueCommand(new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SleepCamera, 1));
                    this.macroCommandFinishedWait.WaitOne();

                    Thread.Sleep(preQueCommandWait);
                    this.QueCommand(new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetIlluminationLed, 0));
                    this.macroCommandFinishedWait.WaitOne();

                    Thread.Sleep(preQueCommandWait);
                    this.QueCommand(new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetStatusLedGreen, 0));
                    this.macroCommandFinishedWait.WaitOne();

                    if (this.hardwareVersion != HardwareVersions.VersionOne)
                    {
                        Thread.Sleep(preQueCommandWait);
                        this.QueCommand(new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetStatusLedBlue, 0));
                        this.macroCommandFinishedWait.WaitOne();
                    }
                }

                // Cleared before the finish events are raised, so handlers see no current macro.
                // The FinishedMacroCommand branch reads the macro from the event args instead.
                this.CurrentlyExecutingMacroCommand = null;
                this.macroCommandRunning = false;
                // An aborted macro raises AbortedMacroCommands and then FinishedMacroCommand, so
                // the handler's finished-state branch runs for aborted macros as well.
                if (this.abortMacroCommand)
                {
                    this.OnMeldatroCoreEventHandler(
                        new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.AbortedMacroCommands) { MacroCommand = aMacroCommand });
                }

                this.OnMeldatroCoreEventHandler(
                    new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommand)
                        {
                            MacroCommand = aMacroCommand
                        });

                if (!this.busyWithMainTask)
                {
                    // No main task in progress therefore setting the system to Idle
                    this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroIdle));
                }
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MainWindowUpdate, "RunMacroCommand: aMacroCommand == null");
            }
        }

        /// <summary>
        /// Has three outcomes. With a macro running, it sets the abort flag and cancels pending
        /// sleeps and cassette waits, and RunMacroCommand then breaks into its power-off sequence;
        /// this path does not raise AbortTaskFinished itself. With the micro connected but no macro
        /// running, it runs a power-down macro through Async.Do and raises AbortTaskFinished
        /// afterwards. Otherwise, when the micro is not connected or an abort is already set, it
        /// only logs and raises AbortTaskFinished.
        /// </summary>
        public void MacroCommandAbort()
        {
            if (this.theMicro.IsMicroConnected() && !this.abortMacroCommand)
            {
                if (this.macroCommandRunning)
                {
                    // Set abort
                    this.abortMacroCommand = true;
                    this.OnMeldatroCoreEventHandler(
                        new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.AbortingMacroCommands)
                            {
                                MacroCommand = this.CurrentlyExecutingMacroCommand
                            });

                    // Reset commands
                    Thread.Sleep(preQueCommandWait);
                    // Both cancels come after the flag is set, so once the blocked command
                    // finishes, the loop in RunMacroCommand already sees the abort.
                    this.CancelSleepMs();
                    this.CancelWaitForCassette();

                    // Graphical representation
                    this.TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
                    // Both states go to Unknown because an interrupted move leaves the position
                    // undetermined.
                    this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;

                    Thread.Sleep(100);
                }
                else
                {
                    // abortMacroCommand is false on this path, so RunMacroCommand does run the
                    // power-down macro rather than skipping it. The work is handed to Async.Do
                    // with ReenteranceMode.Queue.
                    Async.Do(
                        () =>
                            {
                                // Reset commands
                                this.CancelSleepMs();
                                this.CancelWaitForCassette();

                                // Now perform abortion of current macroCommand
                                MacroCommand tempMacroCommand = MacroCommand.GetMacroPowerDown(this);
                                this.RunMacroCommand(tempMacroCommand);

                                // Graphical representation
                                this.TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
                                this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;

                                Thread.Sleep(100);

                                // Tells API subscribers the power-down macro has run and both
                                // drive states have been reset.
                                this.OnMeldatroEventHandler(
                                    new MeldatroEventArgs(
                                        MeldatroConstants.EventTypes.AbortTaskFinished));
                            },
                        ReenteranceMode.Queue);
                }
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LogMessage, "MeldatroCore.MacroCommandAbort: nothing to abort.");
                this.OnMeldatroEventHandler(
                    new MeldatroEventArgs(
                        MeldatroConstants.EventTypes.AbortTaskFinished));
            }
        }
        
        /// <summary>
        /// Like the other helpers here, this builds its macro from a MacroCommand factory and runs
        /// it through RunMacroCommand. It therefore blocks the caller and does nothing while an
        /// abort flag is set.
        /// </summary>
        public void MacroCommandStatusLedGreen(bool aStatusValue)
        {
            MacroCommand tempMacroCommand = MacroCommand.GetMacroStatusLedGreen(this, aStatusValue);
            this.RunMacroCommand(tempMacroCommand);
        }

        public void MacroCommandStatusLedBlue(bool aStatusValue)
        {
            MacroCommand tempMacroCommand = MacroCommand.GetMacroStatusLedBlue(this, aStatusValue);
            this.RunMacroCommand(tempMacroCommand);
        }

        public void MacroCommandStatusLedRed(bool aStatusValue)
        {
            MacroCommand tempMacroCommand = MacroCommand.GetMacroStatusLedRed(this, aStatusValue);
            this.RunMacroCommand(tempMacroCommand);
        }
    
        private void MacroCommandIlluminationLed(int aLedValue)
        {
            MacroCommand tempMacroCommand = MacroCommand.GetMacroIlluminationLed(this, aLedValue);
            this.RunMacroCommand(tempMacroCommand);
        }

        
        /// <summary>
        /// The state is set to Unknown first. If the cassette wait in this macro finishes without
        /// being cancelled, the event handler then moves it to MovingToHome.
        /// </summary>
        private void MacroCommandCassetteWaitForCassetteAndHome()
        {
            this.TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
            MacroCommand tempMacroCommand = MacroCommand.GetMacroSuckInCassetteThenGoHome(this);
            this.RunMacroCommand(tempMacroCommand);
        }

        public void CassetteResetToStart()
        {
            // Moves the cassette by a fixed negative step count through the go-steps macro,
            // blocking like the other helpers.
            MacroCommand tempMacroCommand = MacroCommand.GetMacroCassetteGoSteps(this, -3752);
            this.RunMacroCommand(tempMacroCommand);
        }

        private void MacroCommandCassetteGoToPosition(int anAbsPosition)
        {
            MacroCommand tempMacroCommand = MacroCommand.GetMacroCassetteGoToPosition(this, anAbsPosition);
            this.RunMacroCommand(tempMacroCommand);
        }
        #endregion

        #region Save images
        /// <summary>
        /// Saves the frame as a JPEG in an Images folder relative to the working directory,
        /// creating the folder when needed. A null image saves nothing and raises no event.
        /// </summary>
        private void SaveImage(Bitmap tempImage)
        {
            if (tempImage != null)
            {
                if (!Directory.Exists(@".\Images"))
                {
                    Directory.CreateDirectory(@".\Images");
                }

                // The name is a timestamp to the millisecond, followed by _S and the cassette
                // position and _L and the camera position when those steppers exist, for example
                // <stamp>_S120_L-40.jpg.
                string filename = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff");
                if (this.cassetteStepper != null)
                {
                    filename = filename + "_S" + this.cassetteStepper.CurrentAbsoluteMicroPosition.ToString();
                }

                if (this.cameraStepper != null)
                {
                    filename = filename + "_L" + this.cameraStepper.CurrentAbsoluteMicroPosition.ToString();
                }

                filename = filename + ".jpg";

                string path = Path.Combine(@".\Images", filename);
                tempImage.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                // CameraImageSaved carries the same relative path the file was written to.
                this.OnMeldatroCoreEventHandler(
                    new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraImageSaved) { Path = path });
            }
        }
        #endregion
    }
}
