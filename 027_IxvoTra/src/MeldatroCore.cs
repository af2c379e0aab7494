/*
 * Controls the instrument: it owns the two stepper axes, the serial link to the micro-controller
 * and the microscope camera. It turns motion, LED and EEPROM-configuration requests into
 * ArduinoCommand objects and hands each one to QueCommand. Construction builds these parts and
 * their event subscriptions, then creates a named worker thread (started through MainThreadStart)
 * that runs the startup handshake: search the serial ports, wait on setupWait until the controller
 * is ready, classify the PCB version, configure the steppers, then create and connect the camera.
 * Camera and micro-controller events are translated into core events for listeners. The running
 * flag and setupWait are the state the worker shares with MainThreadStop, which wakes the worker
 * so it can see the flag cleared and close down.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using GuiTools;
using ImageProcessing;
using ImageProcessing.Objects;
using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.HelperClasses;
using LanviZa;
using IxvoTra.Camera;
using IxvoTra.Commands;
using IxvoTra.Micro;
using StepperMotor = IxvoTra.StepperMotor;

namespace IxvoTra {
    public partial class MeldatroCore : IDisposable{

        /// <summary>
        /// Wakes the worker thread during startup. The worker blocks on it once after the serial
        /// search begins and again on each pass of the readiness loop. MainThreadStop also sets it,
        /// so a worker blocked here can notice that running is false and shut down.
        /// </summary>
        private readonly AutoResetEvent setupWait = new AutoResetEvent(false);
        /// <summary>
        /// Stays Unknown until CheckPcbVersion classifies the version string the controller
        /// reports. At startup the blue status LED is switched on only when this is no longer
        /// Unknown.
        /// </summary>
        private HardwareVersions hardwareVersion = HardwareVersions.Unknown;
        /// <summary>
        /// Collects each raw text line reported through MicroRecivedDataLine; those lines are
        /// buffered here instead of being raised as events. CloseDownMainThread stops and clears
        /// it.
        /// </summary>
        private ObjectBuffer asciiLines = new ObjectBuffer("Com port Data");
        /// <summary>
        /// MainThreadStop sets this and commandFinishedWait so that anything waiting on them is
        /// released during shutdown.
        /// </summary>
        private readonly AutoResetEvent sendCommandWait = new AutoResetEvent(false);
        private readonly AutoResetEvent commandFinishedWait = new AutoResetEvent(false);
        private readonly object eventLock = new object();
        private readonly object eventLockApi = new object();
        /// <summary>
        /// Serial link to the controller. It is created in Init before the worker thread exists, so
        /// the worker's handshake and CloseDownMainThread can rely on it.
        /// </summary>
        private MeldatroMicro theMicro;
        /// <summary>
        /// Null until the worker thread reaches InitCamera after the controller is ready. That is
        /// why the camera wrappers below check it before every call.
        /// </summary>
        public MicroscopeCamera TheMicroscopeCamera;
        private StepperMotor cameraStepper;
        private StepperMotor cassetteStepper;
        /// <summary>
        /// Built in Init with this core. Its State and CurrentAbsoluteMicroPosition are copied into
        /// image metadata by CameraCaptureImage(string), as are those of TheCameraDrive.
        /// </summary>
        internal Cassette TheCassette;
        internal CameraDrive TheCameraDrive;
        /// <summary>
        /// MainThreadStop clears this, so no pending command survives shutdown.
        /// </summary>
        private CommandBase nextCommand;
        private CommandBase currentlyExcutingCommand;
        private CommandBase previousCommand;
        /// <summary>
        /// Latest controller report. The SetMicroConfig methods copy their new EEPROM config from
        /// it, and at the end of startup it receives the camera type before being published to
        /// listeners.
        /// </summary>
        internal MicroInfo CurrentInfo;
        private MicroInfo partialInfo;
        private const string ArduinoInfoMarker = "Info: ";
        private const int preQueCommandWait = 10;
        private Thread mainThread;
        /// <summary>
        /// Set before the worker starts and cleared by MainThreadStop. The worker checks it after
        /// every wake on setupWait and closes down once it is false.
        /// </summary>
        private bool running;
        /// <summary>
        /// Loop condition of the startup handshake. SeeIfArduinoThereAndReady clears it after
        /// sending its request, and the worker keeps waiting on setupWait until it is true again.
        /// </summary>
        private bool arduinoReady;
        /// <summary>
        /// CameraCaptureImage(string) copies this into each MicroscopeImage as the LED value
        /// recorded at capture time.
        /// </summary>
        private int illuminationLedvalue;
        private string buildNumber;
        private FocusStack focusStackEngine;
        // is the calibration routine running.
        internal bool Calibrating;
        internal CalibartionResults theCalibrationResults;
        private bool uEyeStreaming;
        private bool easyDriverPower;
        private AutoResetEvent macroCommandFinishedWait = new AutoResetEvent(false);
        /// <summary>
        /// Resolves to a SampleImages folder inside a Meldatro folder under the user's roaming
        /// application-data directory.
        /// </summary>
        private string sampleImagesTempLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Meldatro", "SampleImages");
        private BinaryShrinkMainlyBlackFast shrink = new BinaryShrinkMainlyBlackFast();
        private CultureInfo provider;
        private ObjectBuffer commandBuffer = new ObjectBuffer("Command Buffer");
        private readonly AutoResetEvent commandReturnWait = new AutoResetEvent(false);
        private readonly AutoResetEvent commandWaitingFinish = new AutoResetEvent(false);

        private MeldatroProperties properties;
        private MeldatroCore.MeldatroCoreEventHandlerDel meldatroCoreEventHandlerDel;
        private MeldatroConstants.MeldatroEventHandler meldatroEventHandler;
        /// <summary>
        /// Guard that lets CloseDownMainThread perform its close steps at most once.
        /// </summary>
        private bool closingMainThread;
        private bool macroCommandRunning;
        private EndSwitchStatus cameraEndSwitch;
        private EndSwitchStatus cassetteHomeSwitch;
        private bool StartedManualGoCamera;
        private bool StartedManualGoCassette;
        private MacroCommand CurrentlyExecutingMacroCommand;
        private bool abortMacroCommand;
        private bool cameraSaveNextImage;
        private bool runningCommand;
        private bool busyWithMainTask;
        private Vector2D? lastCentroid;
        private Rectangle? lastCaptureBoundingBox;
        private bool executingApiCommand;
        /// <summary>
        /// Read-only view of the classified board version; it reads Unknown until the worker has
        /// checked the PCB version.
        /// </summary>
        public HardwareVersions HardwareVersion {
            get {
                return hardwareVersion;
            }
        }
        /// <summary>
        /// Becomes true only after the worker has finished the whole startup sequence, just before
        /// the info and ready events are raised.
        /// </summary>
        private bool DeviceInitialized;
        // ctor ================================================================
        public MeldatroCore() {
            // Logs the build number first, then Init creates the parts and subscriptions before
            // Start runs.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.StatusMessage, "MeldatroCore  [build : " + GlobalSettings.GetSettings().BuildNumber + "] started");
            buildNumber = GlobalSettings.GetSettings().BuildNumber;
            Init();
            Start();
        }

        public string BuildNumber {
            get {
                return buildNumber;
            }
        }

        // Private methods =================================================================
        #region init ________________________________

        private void Init() {
            // Order matters here: the cassette and camera drive exist before InitStepper, and the
            // event subscriptions and command buffer are in place before MainThreadInit creates
            // the worker thread, which is not started yet.
            TheCassette = new Cassette(this);
            TheCameraDrive = new CameraDrive(this);
            InitStepper();
            TheMeldatroCoreEventHandler += MeldatroCoreEventHandler;
            theMicro = new MeldatroMicro();
            // Every event from the serial link passes through
            // TheMicro_TheMeldatroMicroEventHandler below.
            theMicro.TheMeldatroMicroEventHandler += TheMicro_TheMeldatroMicroEventHandler;
            SetupCommandBuffer();
            MainThreadInit();
        }

        private void InitCamera() {
            // The camera is built from the properties field. The translator is subscribed here,
            // before ConnectCamera is called, so events the camera raises while connecting can be
            // forwarded.
            TheMicroscopeCamera = new MicroscopeCamera(properties);
            TheMicroscopeCamera.TheCameraEventHandler += TheMicroscopeCameraTheMicroscopeCameraEventHandler;
        }

        /// <summary>
        /// Each axis gets its own StepperMotor whose callbacks are the private methods below.
        /// Whenever a StepperMotor moves, homes, changes its delay or sleeps, the call ends as an
        /// ArduinoCommand handed to QueCommand. The numeric constructor arguments differ between
        /// the two axes and are interpreted by StepperMotor.
        /// </summary>
        private void InitStepper() {
            // init stepper
            cameraStepper = new StepperMotor(48, 8, 487.805, "CameraStepper") {
                SetStepperDelay = SetStepperDelayCamera,
                GoCommand = GoCamera,
                GoHomeCommand = GoHomeCamera,
                SleepAfterGoDel = SleepAfterGoCamera,
                SleepStepperDriver = SleepCamera
            };

            // init stepper
            cassetteStepper = new StepperMotor(200, 16, 69.93, "CassetteStepper") {
                SetStepperDelay = SetStepperDelayCassette,
                GoCommand = GoCassetter,
                GoHomeCommand = GoHomeCassette,
                SleepAfterGoDel = SleepAfterGoCassette,
                SleepStepperDriver = SleepCassette
            };
        }
        #endregion

        public StepperMotor CameraStepper {
            get {
                return cameraStepper;
            }
        }
        public StepperMotor CassetteStepper {
            get {
                return cassetteStepper;
            }
        }

        /// <summary>
        /// The Sleep and SleepAfterGo callbacks convert their flag into a command value of 1 or 0
        /// and queue the result.
        /// </summary>
        private void SleepCamera(bool aVal) {
            ArduinoCommand command = GetArduinoCommandSleepCamera(aVal);
            QueCommand(command);
        }

        private void SleepCassette(bool aVal) {
            ArduinoCommand command = GetArduinoCommandSleepCassette(aVal);
            QueCommand(command);
        }

        private void SleepAfterGoCamera(bool aVal) {
            ArduinoCommand commandCamera = GetArduinoCommandSleepAfterGoCamera(aVal);
            QueCommand(commandCamera);
        }

        private void SleepAfterGoCassette(bool aVal) {
            ArduinoCommand commandCassette = GetArduinoCommandSleepAfterGoCassette(aVal);
            QueCommand(commandCassette);
        }

        /// <summary>
        /// Forwards a relative cassette move. The direction becomes the sign of the step count
        /// inside GetArduinoCommandGoCassette.
        /// </summary>
        private void GoCassetter(StepperMotor.Directions aDirection, int aNumMicroSteps) {
            ArduinoCommand commandCassette = GetArduinoCommandGoCassette(aDirection, aNumMicroSteps);
            QueCommand(commandCassette);
        }

        private void GoCamera(StepperMotor.Directions aDirection, int aNumMicroSteps) {
            ArduinoCommand commandCamera = GetArduinoCommandGoCamera(aDirection, aNumMicroSteps);
            QueCommand(commandCamera);
        }

        private void GoHomeCassette(StepperMotor.Directions adirection, int aNumMicroSteps) {
            ArduinoCommand commandGoHomeCassette = GetArduinoCommandCassetteGoHome(adirection, aNumMicroSteps);
            QueCommand(commandGoHomeCassette);
        }

        private void GoHomeCamera(StepperMotor.Directions adirection, int aNumMicroSteps) {
            ArduinoCommand commandGoHomeCamera = GetArduinoCommandCameraGoHome(aNumMicroSteps);
            QueCommand(commandGoHomeCamera);
        }

        /// <summary>
        /// Copies the controller's current EEPROM config, replaces both well positions and the
        /// camera offset, and queues one command that sets and saves the whole config, so every
        /// other field keeps its last reported value. If CurrentInfo or its config is null, nothing
        /// is queued and an error message is raised instead.
        /// </summary>
        public void SetMicroConfigWell1Well2CameraOffsetPos(int aWell1, int aWell2, int aCameraOffset) {
            if (CurrentInfo != null && CurrentInfo.MircoEepromConfig != null) {
                MircoEepromConfig newConfig = new MircoEepromConfig(CurrentInfo.MircoEepromConfig) {
                                              MicroStepsWell1 = aWell1,
                                              MicroStepsWell2 = aWell2,
                                              MicroStepsCameraOffset = aCameraOffset
                                          };
                ArduinoCommand setMicroConfigCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetMicroConfigAndSaveToEeprom, newConfig);
                QueCommand(setMicroConfigCommand);
            } else {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorMessage, "SetMicroConfigWell1Well2CameraOffsetPos(" + aWell1 + "," + aWell2 + "," + aCameraOffset + "): currentInfo or currentInfo.MircoEepromConfig = null. ");
            }
        }

        /// <summary>
        /// Same copy-modify-queue pattern, changing only MicroStepsWell1. Example: with a reported
        /// Well1 of 1200, a call with 1250 queues a config that differs only in that field.
        /// </summary>
        public void SetMicroConfigWell1Pos(int theInteger) {
            if (CurrentInfo != null && CurrentInfo.MircoEepromConfig != null) {
                MircoEepromConfig newConfig = new MircoEepromConfig(CurrentInfo.MircoEepromConfig) {
                                              MicroStepsWell1 = theInteger
                                          };
                ArduinoCommand setMicroConfigCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetMicroConfigAndSaveToEeprom, newConfig);
                QueCommand(setMicroConfigCommand);
            } else {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorMessage, "SetMicroConfigWell1Pos(" + theInteger + "): currentInfo or currentInfo.MircoEepromConfig = null. ");
            }
        }

        /// <summary>
        /// Same pattern as above, changing only MicroStepsWell2; it queues nothing when no config
        /// has been reported yet.
        /// </summary>
        public void SetMicroConfigWell2Pos(int theInteger) {
            if (CurrentInfo != null && CurrentInfo.MircoEepromConfig != null) {
                MircoEepromConfig newConfig = new MircoEepromConfig(CurrentInfo.MircoEepromConfig) {
                                              MicroStepsWell2 = theInteger
                                          };
                ArduinoCommand setMicroConfigCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetMicroConfigAndSaveToEeprom, newConfig);
                QueCommand(setMicroConfigCommand);
            } else {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorMessage, "SetMicroConfigWell2Pos(" + theInteger + "): currentInfo or currentInfo.MircoEepromConfig = null. ");
            }
        }

        /// <summary>
        /// Same pattern, changing only MicroStepsCameraOffset.
        /// </summary>
        public void SetMicroConfigCameraOffset(int theInteger) {
            if (CurrentInfo != null && CurrentInfo.MircoEepromConfig != null) {
                MircoEepromConfig newConfig = new MircoEepromConfig(CurrentInfo.MircoEepromConfig) {
                                              MicroStepsCameraOffset = theInteger
                                          };
                ArduinoCommand setMicroConfigCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetMicroConfigAndSaveToEeprom, newConfig);
                QueCommand(setMicroConfigCommand);
            } else {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorMessage, "SetMicroConfigCameraOffset(" + theInteger + "): currentInfo or currentInfo.MircoEepromConfig = null. ");
            }
        }

        /// <summary>
        /// Same pattern, changing only MicroStepsEjectOffset.
        /// </summary>
        public void SetMicroConfigEjectOffset(int theInteger) {
            if (CurrentInfo != null && CurrentInfo.MircoEepromConfig != null) {
                MircoEepromConfig newConfig = new MircoEepromConfig(CurrentInfo.MircoEepromConfig) {
                                              MicroStepsEjectOffset = theInteger
                                          };
                ArduinoCommand setMicroConfigCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetMicroConfigAndSaveToEeprom, newConfig);
                QueCommand(setMicroConfigCommand);
            } else {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorMessage, "SetMicroConfigEjectOffset(" + theInteger + "): currentInfo or currentInfo.MircoEepromConfig = null. ");
            }
        }

        /// <summary>
        /// Passes the delay value straight through as the command value for the cassette axis; the
        /// camera variant below does the same for the camera axis.
        /// </summary>
        private void SetStepperDelayCassette(int aDelayUs) {
            ArduinoCommand commandSetDelayusCassette = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetDelayUsCassette, aDelayUs);
            QueCommand(commandSetDelayusCassette);
        }

        private void SetStepperDelayCamera(int aDelayUs) {
            ArduinoCommand commandSetDelayusCamera = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetDelayUsCamera, aDelayUs);
            QueCommand(commandSetDelayusCamera);
        }

        /// <summary>
        /// Switches only the green status LED. Blue and red have their own builders below.
        /// </summary>
        internal void SetStatusLed(bool b) {
            ArduinoCommand commandSetStatusLedGreen = GetArduinoCommandSetStatusLedGreen(b);
            QueCommand(commandSetStatusLedGreen);
        }

        /// <summary>
        /// Queues the given illumination level unchanged as the command value.
        /// </summary>
        public void SetIlluminationLed(int aValue) {
            ArduinoCommand commandSetIlluminationValue = GetArduinoCommandSetIlluminationLed(aValue);
            QueCommand(commandSetIlluminationValue);
        }

        #region Package commands =================
        /// <summary>
        /// Asks the controller for a fresh info report by queueing a GetInfo command.
        /// </summary>
        internal void RequestStatus() {
            ArduinoCommand commandRequestInfo = GetArduinoCommandGetInfo();
            QueCommand(commandRequestInfo);
        }

        /// <summary>
        /// The static builders below create commands without queueing them. Commands with no real
        /// argument use 0, and boolean flags map true to 1 and false to 0.
        /// </summary>
        protected internal static ArduinoCommand GetArduinoCommandGetInfo() {
            ArduinoCommand commandRequestInfo = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.GetInfo, 0);
            return commandRequestInfo;
        }

        protected internal static ArduinoCommand GetArduinoCommandEmergencyStop() {
            ArduinoCommand arduinoEmergencyStopCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.EmergencyStop, 0);
            return arduinoEmergencyStopCommand;
        }

        protected internal static ArduinoCommand GetArduinoCommandSetStatusLedGreen(bool b) {
            ArduinoCommand commandSetStatusLedGreen = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetStatusLedGreen, b ? 1 : 0);
            return commandSetStatusLedGreen;
        }

        protected internal static ArduinoCommand GetArduinoCommandSetStatusLedBlue(bool b) {
            ArduinoCommand commandSetStatusLedBlue = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetStatusLedBlue, b ? 1 : 0);
            return commandSetStatusLedBlue;
        }

        protected internal static ArduinoCommand GetArduinoCommandSetStatusLedRed(bool b) {
            ArduinoCommand commandSetStatusLedRed = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetStatusLedRed, b ? 1 : 0);
            return commandSetStatusLedRed;
        }

        protected internal static ArduinoCommand GetArduinoCommandCameraGoHome(int aNumMicroSteps) {
            ArduinoCommand commandGoHome = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.GoHomeStepsCamera, aNumMicroSteps);
            return commandGoHome;
        }

        /// <summary>
        /// CounterClockwise is encoded by negating the step count. For example, CounterClockwise
        /// with 400 micro-steps yields a GoStepsCamera value of -400. Any other direction leaves
        /// the count as given, so a negative input with CounterClockwise becomes positive.
        /// </summary>
        protected internal static ArduinoCommand GetArduinoCommandGoCamera(StepperMotor.Directions aDirection, int aNumMicroSteps) {
            if (aDirection == StepperMotor.Directions.CounterClockwise) {
                aNumMicroSteps = -aNumMicroSteps;
            }
            ArduinoCommand commandGoCamera = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.GoStepsCamera, aNumMicroSteps);
            return commandGoCamera;
        }

        /// <summary>
        /// The absolute target travels in AbsolutValue instead of in the constructor value that the
        /// relative commands use.
        /// </summary>
        protected internal static ArduinoCommand GetArduinoCommandGoCameraAbsolute(int aPositionMicroSteps) {
            ArduinoCommand commandGoCamera = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.GoStepsCameraAbsolute);
            commandGoCamera.AbsolutValue = aPositionMicroSteps;
            return commandGoCamera;
        }

        protected internal static ArduinoCommand GetArduinoCommandSleepCamera(bool aVal) {
            ArduinoCommand commandSleepCameraStepper = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SleepCamera, aVal ? 1 : 0);
            return commandSleepCameraStepper;
        }

        protected internal static ArduinoCommand GetArduinoCommandSleepAfterGoCamera(bool aVal) {
            ArduinoCommand commandSleepAfterGoCamera = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SleepAfterGoCamera, aVal ? 1 : 0);
            return commandSleepAfterGoCamera;
        }

        /// <summary>
        /// Uses the same sign convention as the camera axis: CounterClockwise with 100 becomes
        /// -100.
        /// </summary>
        protected internal static ArduinoCommand GetArduinoCommandGoCassette(StepperMotor.Directions aDirection, int aNumMicroSteps) {
            if (aDirection == StepperMotor.Directions.CounterClockwise) {
                aNumMicroSteps = -aNumMicroSteps;
            }
            ArduinoCommand commandGoCassette = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.GoStepsCassette, aNumMicroSteps);
            return commandGoCassette;
        }

        protected internal static ArduinoCommand GetArduinoCommandSleepCassette(bool aVal) {
            ArduinoCommand commandSleepCassetteStepper = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SleepCassette, aVal ? 1 : 0);
            return commandSleepCassetteStepper;
        }

        protected internal static ArduinoCommand GetArduinoCommandSleepAfterGoCassette(bool aVal) {
            ArduinoCommand commandSleepAfterGoCassette = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SleepAfterGoCassette, aVal ? 1 : 0);
            return commandSleepAfterGoCassette;
        }

        protected internal static ArduinoCommand GetArduinoCommandSetIlluminationLed(int aValue) {
            ArduinoCommand commandSetIlluminationVal = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.SetIlluminationLed, aValue);
            return commandSetIlluminationVal;
        }

        protected internal static ArduinoCommand GetArduinoCommandCassetteGoHome(StepperMotor.Directions adirection, int aNumMicroSteps) {
            ArduinoCommand arduinoGoHomeCommand = new ArduinoCommand(ArduinoCommand.ArduinoCommandset.GoHomeStepsCassette, aNumMicroSteps);
            return arduinoGoHomeCommand;
        }

        #endregion
        /// <summary>
        /// Maps camera events onto core events. Resolution and grab failures go out through the
        /// API-level MeldatroEventHandler instead of the core handler. Unknown, ClosedCamera,
        /// QueingCameraCommand and SaveFocusStackedImage are deliberately ignored.
        /// </summary>
        private void TheMicroscopeCameraTheMicroscopeCameraEventHandler(object sender, MicroscopeCameraEventArgs args) {
            switch (args.EventType) {
                    #region case CameraConnected CameraReady FinishedCameraCommand CameraDisconnected
                // Only ImageCaptured and ImageAddedToImageList pass the camera's message on.
                // FinishedCameraCommand copies the command and SaveImageFromList copies the path;
                // every other forwarded case raises a bare event.
                case MicroscopeCameraEventArgs.EventTypes.ImageCaptured :
                    MeldatroCoreEventArgs meldatroCoreImageCapturedEvent = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraImageCaptured) {
                                                                             TheMessage = args.EventMessage
                                                                         };
                    OnMeldatroCoreEventHandler(meldatroCoreImageCapturedEvent);
                    break;
                case MicroscopeCameraEventArgs.EventTypes.CameraConnected :
                    MeldatroCoreEventArgs meldatroCoreEventConnected = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraConnected);
                    OnMeldatroCoreEventHandler(meldatroCoreEventConnected);
                    break;

                case MicroscopeCameraEventArgs.EventTypes.CameraReady :
                    MeldatroCoreEventArgs meldatroCoreEventReady = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraReady);
                    OnMeldatroCoreEventHandler(meldatroCoreEventReady);
                    break;

                case MicroscopeCameraEventArgs.EventTypes.FinishedCameraCommand :
                    MeldatroCoreEventArgs meldatroCoreEventfinishedCC = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedCameraCommand) {
                                                                          CameraCommand = args.CameraCommand
                                                                      };
                    OnMeldatroCoreEventHandler(meldatroCoreEventfinishedCC);
                    break;

                case MicroscopeCameraEventArgs.EventTypes.CameraDisconnected :
                    MeldatroCoreEventArgs meldatroCoreEventDisConnected = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraDisconnected);
                    OnMeldatroCoreEventHandler(meldatroCoreEventDisConnected);
                    break;

                    #endregion

                    #region Error conditions
                case MicroscopeCameraEventArgs.EventTypes.CameraNotFound :
                    MeldatroCoreEventArgs meldatroCoreEventCameraNotFound = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraNotFound);
                    OnMeldatroCoreEventHandler(meldatroCoreEventCameraNotFound);
                    break;

                case MicroscopeCameraEventArgs.EventTypes.CameraCouldNotConnect :
                    MeldatroCoreEventArgs meldatroCoreEventNotConnected = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CameraCouldNotConnect);
                    OnMeldatroCoreEventHandler(meldatroCoreEventNotConnected);
                    break;
                    #endregion

                    #region
                case MicroscopeCameraEventArgs.EventTypes.ImageAddedToImageList :
                    MeldatroCoreEventArgs meldatroCoreEventImageAdded
                        = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ImageAddedToImageList) {
                                                                     TheMessage = args.EventMessage
                                                                 };
                    OnMeldatroCoreEventHandler(meldatroCoreEventImageAdded);
                    break;

                case MicroscopeCameraEventArgs.EventTypes.SaveImageFromList :
                    MeldatroCoreEventArgs meldatroCoreEventSaveImage
                        = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.SaveImageFromList) {
                                                                  Path = args.Path
                                                              };
                    OnMeldatroCoreEventHandler(meldatroCoreEventSaveImage);
                    break;
                    #endregion

                // Each failure case is wrapped in braces so that both can declare a local named
                // meldatroCoreArgs.
                case MicroscopeCameraEventArgs.EventTypes.CameraCouldNotConnectAtCorrectResolution: {
                        MeldatroEventArgs meldatroCoreArgs
                            = new MeldatroEventArgs(MeldatroConstants.EventTypes.CameraCouldNotSetResolution);
                        OnMeldatroEventHandler(meldatroCoreArgs);
                        break;
                    }

                case MicroscopeCameraEventArgs.EventTypes.CameraCouldNotGrabImage: {
                        MeldatroEventArgs meldatroCoreArgs = new MeldatroEventArgs(MeldatroConstants.EventTypes.CameraCouldNotGrabImage);
                        OnMeldatroEventHandler(meldatroCoreArgs);
                        break;
                    }
                case MicroscopeCameraEventArgs.EventTypes.Unknown :
                    break;
                case MicroscopeCameraEventArgs.EventTypes.ClosedCamera :
                    break;
                case MicroscopeCameraEventArgs.EventTypes.QueingCameraCommand :
                    break;
                case MicroscopeCameraEventArgs.EventTypes.SaveFocusStackedImage :
                    break;
            }
        }

        /// <summary>
        /// Translates events from the serial link. Connection, disconnection, info and noisy-fault
        /// events are re-raised as core events carrying the same MicroInfo. Raw data lines are
        /// buffered instead, and Unknown is dropped. Any other event type matches no case and is
        /// ignored.
        /// </summary>
        private void TheMicro_TheMeldatroMicroEventHandler(object sender, MeldatroMicroEventArgs args) {
            switch (args.EventType) {
                case MeldatroMicroEventArgs.EventTypes.MicroConnected :
                    MeldatroCoreEventArgs microConnectedCoreEvent = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroConnected) {
                                                                       MicroInfo = args.MicroInfo
                                                                   };
                    OnMeldatroCoreEventHandler(microConnectedCoreEvent);
                    break;

                case MeldatroMicroEventArgs.EventTypes.MicroDisconnected :
                    MeldatroCoreEventArgs microDisconnectedCoreEvent = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroDisconnected) {
                                                                          MicroInfo = args.MicroInfo
                                                                      };
                    OnMeldatroCoreEventHandler(microDisconnectedCoreEvent);
                    break;

                case MeldatroMicroEventArgs.EventTypes.MicroRecivedInfo :
                    MeldatroCoreEventArgs microRecivedInfoEvent = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo) {
                                                                     MicroInfo = args.MicroInfo
                                                                 };
                    OnMeldatroCoreEventHandler(microRecivedInfoEvent);
                    break;

                case MeldatroMicroEventArgs.EventTypes.MicroRecivedDataLine :
                    // Data lines go into asciiLines rather than to listeners, so they are consumed
                    // from that buffer.
                    asciiLines.Add(args.DataLine);
                    break;

                case MeldatroMicroEventArgs.EventTypes.MicroNoisyFault : {
                        MeldatroCoreEventArgs meldatroCoreEventCameraCouldNotGrabImage = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroNoisyFault) {
                                                                                           MicroInfo = args.MicroInfo
                                                                                       };
                        OnMeldatroCoreEventHandler(meldatroCoreEventCameraCouldNotGrabImage);
                        break;
                    }
                case MeldatroMicroEventArgs.EventTypes.Unknown :
                    break;
            }
        }

        /// <summary>
        /// Connects first, then applies the exposure mode and the exposure value from Properties,
        /// both under the parameter name Exposure.
        /// </summary>
        private void ConnectCamera() {
            TheMicroscopeCamera.ConnectCamera();
            TheMicroscopeCamera.SetAutoParameter(Properties.CameraExposureAuto, "Exposure");
            TheMicroscopeCamera.SetValueParameter(Properties.CameraExposureValue, "Exposure");

        }

        /// <summary>
        /// Does not connect directly: it queues a ProgramCommand carrying the camera name, so the
        /// connection happens when that command is processed.
        /// </summary>
        public void ConnectCamera(string aCameraName) {
            ProgramCommand connectCameracommand = new ProgramCommand(ProgramCommand.ProgramCommandTypes.ConnectCamera, this) {
                                                  TheCameraName = aCameraName
                                              };
            QueCommand(connectCameracommand);
        }

        /// <summary>
        /// This wrapper and those below do nothing, or report false or null, while
        /// TheMicroscopeCamera is null, which is the case until InitCamera has run.
        /// </summary>
        public void CameraCaptureImage() {
            if (TheMicroscopeCamera != null) {
                TheMicroscopeCamera.CaptureImage();
            }
        }

        

        /// <summary>
        /// Takes a snapshot of the camera drive and cassette states, their absolute positions and
        /// illuminationLedvalue at the moment of the call. The image record therefore describes
        /// where the axes stood when the capture was requested.
        /// </summary>
        public void CameraCaptureImage(string aMessage) {
            if (TheMicroscopeCamera != null) {
                MicroscopeImage micImage = new MicroscopeImage();
                micImage.Message = aMessage;
                micImage.CameraState = TheCameraDrive.State;
                micImage.CameraPos = TheCameraDrive.CurrentAbsoluteMicroPosition;
                micImage.CassetteState = TheCassette.State;
                micImage.CasssettePos = TheCassette.CurrentAbsoluteMicroPosition;
                micImage.LedValue = illuminationLedvalue;
                TheMicroscopeCamera.CaptureImage(micImage);
            }
        }

        public void ChangeMediaType(int aMediaType) {
            if (TheMicroscopeCamera != null) {
                TheMicroscopeCamera.ChangeMediaType(aMediaType);
            }
        }

        public void ChangeMediaType(MicroscopeCamera.CameraResolutions aCameraResolutions) {
            if (TheMicroscopeCamera != null) {
                TheMicroscopeCamera.ChangeMediaType(aCameraResolutions);
            }
        }

        public void CameraStartContinousCapture() {
            if (TheMicroscopeCamera != null) {
                TheMicroscopeCamera.StartContinuousCapture();
            }
        }

        public void CameraStopContinousCapture() {
            if (TheMicroscopeCamera != null) {
                TheMicroscopeCamera.StopContinuousCapture();
            }
        }
        public bool CameraContinousCapture {
            get {
                return TheMicroscopeCamera != null && TheMicroscopeCamera.ContinuousCapture;
            }
        }

        public Bitmap CameraImage {
            get {
                if (TheMicroscopeCamera != null) {
                    return TheMicroscopeCamera.Image;
                }
                return null;
            }
        }

        /// <summary>
        /// running is set before the thread starts, so the worker's first check after a wake sees
        /// true unless a stop has already been requested.
        /// </summary>
        private void MainThreadStart() {
            running = true;
            mainThread.Start();
        }

        /// <summary>
        /// Shutdown order: running is cleared first, then setupWait is set so a worker blocked in
        /// startup sees the flag and runs CloseDownMainThread. The two command waits are set to
        /// release any other waiter. The worker gets up to 10 seconds to end before it is aborted,
        /// and the field is then cleared so MainThreadInit could create a new thread.
        /// </summary>
        private void MainThreadStop() {
            running = false;
            nextCommand = null;
            setupWait.Set();
            nextCommand = null;
            sendCommandWait.Set();
            Thread.Sleep(100);
            commandFinishedWait.Set();
            if (mainThread != null) {
                mainThread.Join(10000);
                if (mainThread.IsAlive) {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WarningMessage, "Main worker thread could not be stopped, aborting.");
                    mainThread.Abort();
                }
                mainThread = null;
            }
        }

        /// <summary>
        /// Creates the worker only when none exists; starting it is left to MainThreadStart.
        /// </summary>
        private void MainThreadInit() {
            if (mainThread == null) {
                mainThread = new Thread(MainThreadWorker) {
                                       Name = "MeldatroCoreMainThread"
                                   };
            }
        }

        /// <summary>
        /// Performs the startup handshake once and then returns, so the thread ends after
        /// ReadyToReceiveCommands is raised. Every blocking wait on setupWait is followed by a
        /// running check, so MainThreadStop can cut the sequence short at any point before the
        /// controller is ready.
        /// </summary>
        private void MainThreadWorker() {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageEvent, "Main worker thread starting.");
            SetupAsciiLineBuffer();
            // The serial search runs asynchronously. The worker does not poll it; it blocks on
            // setupWait until something wakes it.
            theMicro.SearchAndOpenMicroOnSerialPortsAsync();
            // Both stepper positions are reset to zero before the controller is known to be ready.
            ResetStepper();
            setupWait.WaitOne();
            if (!running) {
                CloseDownMainThread();
                return;
            }
            // The info request is sent once. The loop below does not resend it, so each further
            // wake of setupWait only rechecks arduinoReady and running.
            SeeIfArduinoThereAndReady();
            while (!arduinoReady) {
                setupWait.WaitOne();
                if (!running) {
                    CloseDownMainThread();
                    return;
                }
            }
            // CheckPcbVersion reads PcbVersion from CurrentInfo without a null check, so
            // CurrentInfo must be set by the time arduinoReady becomes true. The version is
            // classified before the camera and LEDs are handled.
            CheckPcbVersion(CurrentInfo);
            ConfigureStepper(CurrentInfo);
            InitCamera();
            ConnectCamera();
            // Green status goes off. Blue is requested only when the PCB version was recognised;
            // with an Unknown version the blue LED is not touched.
            MacroCommandStatusLedGreen(false);
            if (hardwareVersion != HardwareVersions.Unknown) {
                MacroCommandStatusLedBlue(true);
            }

            DeviceInitialized = true;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageEvent, "Ready to receive commands.");
            // The camera type is written into CurrentInfo before the info event is re-raised, so
            // listeners receive the report with the camera filled in. That info event always comes
            // before ReadyToReceiveCommands.
            if (TheMicroscopeCamera != null) {
                CurrentInfo.CameraType = TheMicroscopeCamera.CameraType;
            }
            MeldatroCoreEventArgs meldatroCoreEventArgsMicroInfo = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroRecivedInfo) {
                                                                 MicroInfo = CurrentInfo
                                                             };
            OnMeldatroCoreEventHandler(meldatroCoreEventArgsMicroInfo);

            MeldatroCoreEventArgs meldatroCoreEventArgsReady = new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ReadyToReceiveCommands) {
                                                             MicroInfo = CurrentInfo
                                                         };
            OnMeldatroCoreEventHandler(meldatroCoreEventArgsReady);
        }

        /// <summary>
        /// Only the first call does any work: it closes the camera if one was created, closes the
        /// serial link, then stops and clears the raw line buffer.
        /// </summary>
        private void CloseDownMainThread() {
            if (!closingMainThread) {
                closingMainThread = true;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageEvent, "Started CloseDownMainThread");
                if (TheMicroscopeCamera != null) {
                    TheMicroscopeCamera.Close();
                }
                theMicro.Close();
                asciiLines.Stop();
                asciiLines.Clear();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageEvent, "Main worker thread stopped.");
            }
        }

        /// <summary>
        /// Classifies by the leading character of the reported string. "2.0" gives VersionTwo, "1"
        /// or "12" give VersionOne, and an empty or any other string gives Unknown with an error
        /// message. A null PcbVersion would throw on StartsWith. The resulting version is logged in
        /// every case.
        /// </summary>
        private void CheckPcbVersion(MicroInfo currentInfo) {
            string s = currentInfo.PcbVersion;
            if (s.StartsWith("1")) {
                hardwareVersion = HardwareVersions.VersionOne;
            } else if (s.StartsWith("2")) {
                hardwareVersion = HardwareVersions.VersionTwo;
            } else {
                hardwareVersion = HardwareVersions.Unknown;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ErrorMessage, "Wrong PCB version read: " + s);
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageEvent, "PCB version " + s + " setting hardware version to " + (hardwareVersion));
        }

        private void ResetStepper() {
            cameraStepper.ResetToZero();
            cassetteStepper.ResetToZero();
        }

        /// <summary>
        /// Sends the single-character request "i" to the controller, then marks it not ready, so
        /// the startup loop waits until arduinoReady is true again. If theMicro is null, only a
        /// warning is raised and arduinoReady keeps its current value.
        /// </summary>
        private void SeeIfArduinoThereAndReady() {
            if (theMicro != null) {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.MessageEvent, "SeeIfArduinoThereAndReady: Requesting information.");
                theMicro.SendData("i");
                arduinoReady = false;
            } else {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WarningMessage, "SeeIfArduinoThereAndReady: theSerialPort == null");
            }
        }
    }
}
