/*
 * Drives a serial-port micro controller that moves a camera actuator and a cassette stepper,
 * switches status LEDs and sets an illumination level. Connect probes each COM port at two baud
 * rates until one answers the probe, then starts a thread that reads lines and turns recognised
 * replies into flags and cached values. Each public command method clears its flag, writes a short
 * command through SendMicroCommand, then spins on a pool thread until the read thread sets that
 * flag, cancellation is requested, or ten seconds pass with no traffic. All commands share one set
 * of flags and one response buffer, so each command has to finish before the next one is sent.
 */
namespace LanviZa.MicroController.Kamahi
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Text.RegularExpressions;
    using System.IO.Ports;
    using System.Text;
    using LanviZa.Interfaces.MicroController;
    using LanviZa.Interfaces.SerialPort;
    using LanviZa.Log;
    using LanviZa.MicroController.SerialPort;
    using LanviZa.Resources.Log;
    using LanviZa.Resources.SerialPort;
    using LanviZa.Resources.Status;
    using LanviZa.Simulator;
    #endregion
    
    /// <summary>
    /// A controller for Kamahi's Micro-I micro controller
    /// </summary>
    public class MicroController : IMicroController
    {
        /// <summary>
        /// The single shared instance, created on the first read of Instance and kept for the life
        /// of the process.
        /// </summary>
        private static IMicroController _Instance;

        /// <summary>
        /// The first of the two baud rates tried on every port while searching for the device.
        /// </summary>
        private const int BaudRate57K = 57600;

        /// <summary>
        /// The second baud rate, tried on a port only after the lower rate has failed there.
        /// </summary>
        private const int BaudRate115K = 115200;

        private const Parity parity = Parity.None;

        private const int dataBits = 8;

        private const StopBits stopBits = StopBits.One;

        /// <summary>
        /// Probe reply prefix: FindMicroi takes a port as the device when the first line read after
        /// writing "s" starts with this text, ignoring case.
        /// </summary>
        private const string MicroReceiveStringNotMuch = "nmu";

        private string lastLine;
        /// <summary>
        /// Holds every non-blank line received since the last SendMicroCommand, each followed by a
        /// blank line. GetStatus parses it whole. Null means no line has arrived since the last
        /// send.
        /// </summary>
        private StringBuilder sbResponse;

        /// <summary>
        /// Set by the read thread on a "Finished GO" line. All four movement methods clear and poll
        /// this one flag, so only one move can be awaited at a time.
        /// </summary>
        private bool finishedGo = false;

        /// <summary>
        /// Set by the read thread on an "Emergency Stop" line; EmergencyStop clears it before
        /// sending and then waits on it.
        /// </summary>
        private bool emergencyStopComplete = false;

        /// <summary>
        /// Updated from L0, L1, End3LinAct: and HitEndSwitchL: lines and cleared by Connect. While
        /// it is true, CameraGotoHome sends nothing and CameraGoDown skips its move.
        /// </summary>
        private bool cameraIsHome = false;

        /// <summary>
        /// Acknowledgement for the l command, set on any line starting with IllLed:.
        /// </summary>
        private bool illuminationSet = false;

        /// <summary>
        /// Set on the "Info: Config: Magic:" line, which GetStatus takes as the end of the reply to
        /// the i command.
        /// </summary>
        private bool statusLoadComplete;

        /// <summary>
        /// Acknowledgement for the m command, set on a line starting with SsleepAfterGo:.
        /// </summary>
        private bool cassetteSleepAfterGoSet;

        /// <summary>
        /// Acknowledgement for the n command, set on a line starting with LsleepAfterGo:.
        /// </summary>
        private bool cameraSleepAfterGoSet;

        /// <summary>
        /// Acknowledgement for the k command, set on a line starting with SleepMotorS:.
        /// </summary>
        private bool cassetteSleepStepperComplete;

        /// <summary>
        /// Acknowledgement for the j command, set on a line starting with SleepMotorL:.
        /// </summary>
        private bool cameraSleepAccuatorComplete;

        /// <summary>
        /// Starts at construction time and is refreshed by each command sent and each line received.
        /// </summary>
        private DateTime LastComMessageTime = DateTime.Now;

        /// <summary>
        /// Acknowledgement for the t command, set on a line starting with StatusLed:.
        /// </summary>
        private bool greenStatusSet = false;

        /// <summary>
        /// Acknowledgement for the r command, set on a line starting with StatusLedGreen:.
        /// </summary>
        private bool blueStatusSet = false;

        /// <summary>
        /// Acknowledgement for the o command, set on a line starting with StatusLedRed:.
        /// </summary>
        private bool redStatusSet = false;

        /// <summary>
        /// Cached LED state that SetBlueStatusLightOn compares against to skip a redundant send.
        /// GetStatus fills it, and so does the acknowledgement line.
        /// </summary>
        private bool blueLedOn;

        /// <summary>
        /// Cached LED state that SetGreenStatusLightOn compares against; filled by GetStatus and by
        /// the StatusLed: acknowledgement.
        /// </summary>
        private bool greenLedOn;

        /// <summary>
        /// Set from a StatusLedRed: line, true only when that line ends in ": 1".
        /// </summary>
        private bool redLedOn;

        /// <summary>
        /// Cached illumination level, filled by GetStatus and by IllLed: lines. A second token that
        /// does not parse sets it to 0, because int.TryParse writes 0 when it fails.
        /// </summary>
        private int illuminationValue;

        /// <summary>
        /// Cached sleep-after-go setting for the cassette. SetCassetteSleepAfterGo changes it only
        /// after the device acknowledges.
        /// </summary>
        private bool cassetteStepperSleepAfterGo;

        /// <summary>
        /// Cached sleeping state of the cassette stepper, changed by SleepCassetteStepper only
        /// after acknowledgement.
        /// </summary>
        private bool cassetteStepperSleeping;

        /// <summary>
        /// Cached sleep-after-go setting for the camera actuator, changed by SetCameraSleepAfterGo
        /// only after acknowledgement.
        /// </summary>
        private bool cameraAccuatorSleepAfterGo;

        /// <summary>
        /// Cached sleeping state of the camera actuator, changed by SleepCameraAcctuator only after
        /// acknowledgement.
        /// </summary>
        private bool cameraAccuatorSleeping;

        /// <summary>
        /// Null until GetStatus stores a parsed status. Every setter that compares against a cached
        /// value calls GetStatus first while this is null.
        /// </summary>
        private MicroControllerStatus lastStatus;

        /// <summary>
        /// Reset to 0 at the start of each cassette move and raised by one for every S0 or S1 line
        /// received.
        /// </summary>
        private int stepperStepCount;
        
        /// <summary>
        /// Reset to 0 at the start of each camera move and raised by one for every L0 or L1 line
        /// received.
        /// </summary>
        private int accuatorStepCount;

        /// <summary>
        /// List order sets the probe order: 57600 is tried before 115200 on each port.
        /// </summary>
        private readonly List<int> baudRates = new List<int> { BaudRate57K, BaudRate115K };

        /// <summary>
        /// Seconds with no command sent and no line received after which every wait loop gives up.
        /// The comparison is strictly greater-than, so exactly 10.0 s is not yet a timeout.
        /// </summary>
        private double secondsToWaitForComMessage = 10;

        /// <summary>
        /// Prefix of the status lines. ParseStatus removes its six characters before splitting some
        /// lines, which moves the token indexes it reads.
        /// </summary>
        private string infoMarker = "Info: ";

        /// <summary>
        /// Guards creation of the single instance in Instance.
        /// </summary>
        private static object instanceSyncLock = new object();
        /// <summary>
        /// Serialises port reads in ReadLine, writes in SendMicroCommand and port disposal in
        /// Disconnect, so the port is not disposed in the middle of a read or a write.
        /// </summary>
        private static object microSyncLock = new object();

        #region Constructors and Destructors

        /// <summary>
        /// Prevents a default instance of the 
        /// <see cref="MicroController"/> class from being created.
        /// </summary>
        private MicroController()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Instance of the LanviZa.MicroController.Kamahi.MicroController
        /// </summary>
        public static IMicroController Instance
        {
            // Double-checked creation: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both passed the outer test from building two
            // instances.
            get
            {
                if (_Instance == null)
                {
                    lock (instanceSyncLock)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new MicroController();
                        }
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Gets or sets the Coms Port 
        /// </summary>
        private ISerialPortIo ComPort { get; set; }

        /// <summary>
        /// Connect's to the MicroController
        /// </summary>
        /// <returns>True if the Micro is found</returns>
        public async Task<bool> Connect()
        {
            // Connect takes three steps in order: a USB listing, which only logs what it finds,
            // then the port search, then the start of the read thread on the port that was found.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Connecting to the Micro-I", "Connect");

            // Make sure we can see the usb device
            await FindMicroIUSBDevice();

            // Port names arrive in reverse order, so the last-listed port is probed first.
            var comPorts = await this.GetPorts();
            // FindMicroi returns an open port, or null when no port and baud rate combination
            // answered the probe.
            this.ComPort = await this.FindMicroi(comPorts);

            // StartPortReadThread does nothing when ComPort is null, so no read thread runs when
            // the device was not found.
            this.StartPortReadThread();

            // Need to recalibrate the camera
            this.cameraIsHome = false;

            // Found means only that a port answered the probe; the USB listing above plays no part
            // in it.
            bool found = this.ComPort != null;

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Micro-I {0}", found ? string.Format("Found on COM Port {0}", this.ComPort.PortName) : "Not found"), "Connect");
            return found;
        }

        /// <summary>
        /// Disconnect's from the MicroController
        /// </summary>
        /// <returns>Task association with the work</returns>
        public async Task Disconnect()
        {
            // All shutdown steps run on a pool thread and block with Wait. Each step has its own
            // try/catch, so a failing step, for example on a port that is already gone, does not
            // stop the steps after it.
            await Task.Factory.StartNew(() =>
                {
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Disconnecting the Micro-I", "Disconnect");

                    if (this.ComPort != null)
                    {
                        try
                        {
                            // Null tokens are passed, so no shutdown step can be cancelled. Lights
                            // go off first, then the status LEDs, then both motors are put to
                            // sleep, and only then is the port closed.
                            this.SetIllumination(0, null).Wait();
                        }
                        catch
                        {
                        }

                        try
                        {
                            this.SetBlueStatusLightOn(false, null).Wait();
                        }
                        catch
                        {
                        }

                        try
                        {
                            this.SetGreenStatusLightOn(false, null).Wait();
                        }
                        catch
                        {
                        }

                        try
                        {
                            this.SetRedStatusLightOn(false, null).Wait();
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Asks the cassette stepper to sleep now; SleepCassetteStepper sends
                            // nothing when the cached state already shows it sleeping.
                            this.SleepCassetteStepper(true, null).Wait();
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Asks the camera actuator to sleep now, the last command written
                            // before the port is closed.
                            this.SleepCameraAcctuator(true, null).Wait();
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Taking the port lock means the read thread is not inside ReadLine
                            // while the port is disposed.
                            lock (microSyncLock)
                            {
                                // Checked again inside the lock, because another caller may
                                // already have closed the port.
                                if (this.ComPort != null)
                                {
                                    // Clearing the flag lets the read loop end after its current
                                    // pass. The thread is not joined here.
                                    this.StopPortReadThread();
                                    this.ComPort.Dispose();
                                    // With ComPort null, later commands write nothing and wait out
                                    // the timeout, and ReadLine also clears the read flag.
                                    this.ComPort = null;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Micro-I Disconnected", "Disconnect");
                });
        }
        /// <summary>
        /// Sends g followed by the step count (delta 200 sends "g200") and waits for Finished GO,
        /// for the camera to reach home, for cancellation, or for 10 s of silence. When delta is 0,
        /// or the camera is already flagged home, the move is skipped and nothing is sent.
        /// </summary>
        public async Task CameraGoDown(int delta, CancellationTokenSource cancelToken)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Diagnostic, string.Format("Moving camera down {0} steps", delta), "CameraGoDown");

            // Both values are reset before sending, so a Finished GO left over from an earlier
            // move cannot end this wait at once, and the step count covers only this move.
            this.finishedGo = false;
            this.accuatorStepCount = 0;

            if (delta == 0 || this.cameraIsHome)
            {
                this.finishedGo = true;
            }
            else
            {
                // Send command to Go Camera
                await this.SendMicroCommand(string.Format("g{0}", delta), cancelToken);

                // The wait spins on a pool thread without sleeping, polling flags that only the
                // read thread sets.
                await Task.Factory.StartNew(
                    () =>
                    {
                        // Unlike the other moves, this wait also ends as soon as a line marks the
                        // camera as home.
                        while (!this.finishedGo && !this.cameraIsHome && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.CameraGoDown cancelled", "CameraGoDown");
                                // On cancellation the motion is stopped and the stop is awaited
                                // before the wait ends. The method then finishes normally, without
                                // throwing.
                                this.EmergencyStop().Wait();
                                return;
                            }
                        }
                    });
            }

            // This message is logged whether the move finished, timed out or was cancelled.
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Diagnostic, string.Format("Finished moving camera down {0} steps", delta), "CameraGoDown");
        }

        /// <summary>
        /// Move Camera to Home Switch Position, (Z axis starting position)
        /// </summary>
        /// <returns>Async Task</returns>
        public async Task<bool> CameraGotoHome(CancellationTokenSource cancelToken)
        {
            // Returns at once with true when the camera is already flagged home; otherwise it
            // makes up to five attempts.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Moving camera to home"), "CameraGotoHome");
            if (this.cameraIsHome)
            {
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Camera is already home"), "CameraGotoHome");
            }
            else
            {
                // There are moments where the camera wont move
                // MicroI will send the end switch but wont 
                // move, checking the GUImainWindow it isn't
                // at the switch

                await Task.Factory.StartNew(
                () =>
                {
                    // 5 Attempts to home the camera
                    for (int i = 0; i < 5; i++)
                    {
                        // The loop stops as soon as the flag is true, so a successful first
                        // attempt sends only one command.
                        if (cameraIsHome)
                        {
                            break;
                        }
                        //send go home (y5500)
                        this.SendMicroCommand("y5500", cancelToken).Wait();

                        // wait for home
                        while (!this.cameraIsHome && !this.ComMessageTimeout())
                        {
                            // Cancellation stops the motion and leaves the whole retry loop, not
                            // just the current attempt.
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.CameraGotoHome cancelled", "CameraGotoHome");
                                this.EmergencyStop().Wait();
                                return;
                            }
                        }
                    }
                });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Camera {0}", this.cameraIsHome ? "moved to home" : "did not reach home switch"), "CameraGotoHome");
            // False after five attempts means that each attempt waited until 10 s passed with no
            // line. The clock restarts at each send, so every attempt gets a full wait.
            return this.cameraIsHome;
        }

        /// <summary>
        /// Move Camera up delta steps
        /// </summary>
        /// <param name="delta">Camera steps move</param>
        /// <returns>Async Task</returns>
        public async Task CameraGoUp(int delta, CancellationTokenSource cancelToken)
        {
            // Sends g, a minus sign and the step count (delta 150 sends "g-150"). There is no home
            // check, because moving up leaves the home switch.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Moving camera up {0} steps", delta), "CameraGoUp");

            // Reset before sending, so an earlier Finished GO cannot end this wait early.
            this.finishedGo = false;
            this.accuatorStepCount = 0;
                
            if (delta == 0)
            {
                this.finishedGo = true;
            }
            else
            {
                // Send command to Go Camera, G command
                await this.SendMicroCommand(string.Format("g-{0}", delta), cancelToken);

                await Task.Factory.StartNew(
                () =>
                {
                    // Ends only on Finished GO, on timeout or on cancellation; home switch lines
                    // do not end an upward move.
                    while (!this.finishedGo && !this.ComMessageTimeout())
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.CameraGoUp cancelled", "CameraGoUp");
                            // Stops the motion before the wait ends; the method then completes
                            // without throwing.
                            this.EmergencyStop().Wait();
                            return;
                        }
                    }
                });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished moving camera up {0} steps", delta), "CameraGoUp");
        }

        /// <summary>
        /// Moves the Cassette backward delta steps
        /// </summary>
        /// <param name="delta">Steps to move</param>
        /// <returns>Async Task</returns>
        public async Task CassetteGoBackward(int delta, CancellationTokenSource cancelToken)
        {
            // Sends h, a minus sign and the step count (delta 40 sends "h-40"), then waits for
            // Finished GO, for cancellation, or for 10 s of silence.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Moving cassette backwards {0} steps", delta), "CassetteGoBackward");
            this.finishedGo = false;
            // The cassette counter is reset here, and S0/S1 lines raise it while the move runs.
            this.stepperStepCount = 0;

            if (delta == 0)
            {
                this.finishedGo = true;
            }
            else
            {
                // Send command to Go Cassette Backwards, h- command
                await this.SendMicroCommand(string.Format("h-{0}", delta), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        // The cassette moves have no end-switch exit; only Finished GO, timeout or
                        // cancellation ends the wait.
                        while (!this.finishedGo && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.CassetteGoBackward cancelled", "CassetteGoBackward");
                                // Cancellation sends an emergency stop and waits for it before
                                // this wait ends.
                                this.EmergencyStop().Wait();
                                return;
                            }
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished moving cassette backwards {0} steps", delta), "CassetteGoBackward");
        }

        /// <summary>
        /// Moves the Cassette forward delta steps
        /// </summary>
        /// <param name="delta">Steps to move</param>
        /// <returns>Task</returns>
        public async Task CassetteGoForward(int delta, CancellationTokenSource cancelToken)
        {
            // Sends h followed by the step count (delta 40 sends "h40"). EmergencyStop also calls
            // this with delta 1 when no stop confirmation arrives.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Moving cassette forwards {0} steps", delta), "CassetteGoForward");
            this.finishedGo = false;
            this.stepperStepCount = 0;

            if (delta == 0)
            {
                this.finishedGo = true;
            }
            else
            {
                // Send command to Go Cassette Forwards, h command
                await this.SendMicroCommand(string.Format("h{0}", delta), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        // Same wait as the backward move: Finished GO, timeout or cancellation.
                        while (!this.finishedGo && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.CassetteGoForward cancelled", "CassetteGoForward");
                                // Cancellation sends an emergency stop and waits for it before
                                // this wait ends.
                                this.EmergencyStop().Wait();
                                return;
                            }
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished moving cassette forwards {0} steps", delta), "CassetteGoForward");
        }

        /// <summary>
        /// Gets the status of the Micro-I
        /// </summary>
        /// <returns>Task with a MicroIStatus</returns>
        public async Task<MicroControllerStatus> GetStatus(CancellationTokenSource cancelToken)
        {
            // Sends i and collects every line up to the "Info: Config: Magic:" line, then parses
            // that buffer and refreshes the cached values the setters compare against.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Retreiving Micro-I status"), "GetStatus");

            // Cleared before sending, so only the end line of this reply ends the wait.
            this.statusLoadComplete = false;
            // SendMicroCommand also clears the response buffer, so the buffer holds only lines
            // received after this request.
            await this.SendMicroCommand("i", cancelToken);

            // Cancellation here only stops the wait; no emergency stop is sent, since nothing
            // moves.
            await Task.Factory.StartNew(
                () =>
                    {
                        while (!this.statusLoadComplete && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.GetStatus cancelled", "GetStatus");
                                return;
                            }
                        }
                    });

            // Null here means no non-blank line arrived after the request, for example when the
            // device never answered within 10 s.
            if (this.sbResponse == null)
            {
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Micro-I status retreval failed", "GetStatus");
                this.lastStatus = null;
            }
            else
            {
                // Parses whatever the buffer holds, which after a timeout or cancellation can be
                // only part of the reply. Missing values then keep ParseStatus defaults.
                MicroControllerStatus status = await this.ParseStatus(this.sbResponse.ToString());

                if (status == null)
                {
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Micro-I status retreval failed", "GetStatus");
                }
                else
                {
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Micro-I status retrived", "GetStatus");
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, status.ToString(), "GetStatus");
                }

                // Stores the parsed status and copies its fields into the caches, so later setters
                // compare against what the device reported.
                this.lastStatus = status;
                this.blueLedOn = this.lastStatus.BlueLedOn;
                this.greenLedOn = this.lastStatus.GreenLedOn;
                this.illuminationValue = this.lastStatus.IlluminationValue;
                this.cassetteStepperSleepAfterGo = this.lastStatus.CassetteStepperSleepAfterGo;
                this.cassetteStepperSleeping = this.lastStatus.CassetteStepperSleeping;
                this.cameraAccuatorSleepAfterGo = this.lastStatus.CameraAccuatorSleepAfterGo;
                this.cameraAccuatorSleeping = this.lastStatus.CameraAccuatorSleeping;
            }

            return this.lastStatus;
        }

        /// <summary>
        /// Turn the Blue status light On or Off
        /// </summary>
        /// <param name="on">True to turn on</param>
        /// <returns>Async Task</returns>
        public async Task SetBlueStatusLightOn(bool on, CancellationTokenSource cancelToken)
        {
            // Reads the status first if none is cached, sends nothing when the cached state
            // already matches, and otherwise sends r1 or r0 and waits for the acknowledgement.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Turning Blue status light {0}", on ? "On" : "Off"), "SetBlueStatusLightOn");

            // Cleared before the cache check, so a stale acknowledgement cannot end the wait
            // early.
            this.blueStatusSet = false;
            // Loads the cache once; after that the setters rely on cached values and
            // acknowledgement lines.
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, Blue is already same as requested value
            if (this.blueLedOn == on)
            {
                // The flag is set even though nothing was sent, so the acknowledgement state
                // matches the LED state.
                this.blueStatusSet = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Blue status light is already {0}", on ? "On" : "Off"), "SetBlueStatusLightOn");
            }
            else
            {
                //All three LEDs must be 0 (off) or 1 (on).
                
                //If a 1 is sent in the yellow LED to be turned on, 
                //the blue LED will turn on and the green LED will turn off.
                
                //If a 0 is sent in the yellow to be turned off, 
                //the green LED will turn on and the blue LED will turn off.
                
                //All other send (red or 2) will leave the indicator in the 
                //color it was in previously.

                // Send command to Set Status Blue, r1 command for true, r0 for false
                int newBlueLedStatus = on ? 1 : 0;
                // Sends r1 or r0; the read thread sets blueStatusSet, and updates the cache from
                // the reply, when a StatusLedGreen: line arrives.
                await this.SendMicroCommand(string.Format("r{0}", newBlueLedStatus), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        // Waits for that acknowledgement, for cancellation, or for 10 s of
                        // silence.
                        while (!this.blueStatusSet && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SetBlueStatusLightOn cancelled", "SetBlueStatusLightOn");
                                return;
                            }
                        }
                    });
                // A further quarter-second pause after the acknowledgement or timeout; the green
                // and red setters have no such pause.
                await Task.Delay(250);
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished turning Blue status light {0}", on ? "On" : "Off"), "SetBlueStatusLightOn");
        }

        /// <summary>
        /// Turn the Green status light On or Off
        /// </summary>
        /// <param name="on">True to turn on</param>
        /// <returns>Async Task</returns>
        public async Task SetGreenStatusLightOn(bool on, CancellationTokenSource cancelToken)
        {
            // Same pattern as the blue setter: status is read if needed, the cache is compared,
            // then t1 or t0 is sent and the acknowledgement awaited.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Turning Green status light {0}", on ? "On" : "Off"), "SetGreenStatusLightOn");

            // Cleared before the cache check, so an old acknowledgement cannot end this wait.
            this.greenStatusSet = false;
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, Green is already same as requested value
            if (this.greenLedOn == on)
            {
                // The flag is set even though nothing was sent, so the acknowledgement state
                // matches the LED state.
                this.greenStatusSet = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Green status light is already {0}", on ? "On" : "Off"), "SetGreenStatusLightOn");
            }
            else
            {
                // All three LEDs must be 0 (off) or 1 (on).
                // If a 1 is sent in the yellow LED to be turned on, the blue LED will turn on and the green LED will turn off.
                // If a 0 is sent in the yellow to be turned off, the green LED will turn on and the blue LED will turn off.
                // All other send (red or 2) will leave the indicator in the color it was in previously.

                // Send command to Set Status Green, t1 command for true, t0 for false
                int newGreenLedStatus = on ? 1 : 0;
                // Sends t1 or t0. A reply line starting with StatusLed: sets greenStatusSet and
                // sets greenLedOn to whether the line ends in ": 1".
                await this.SendMicroCommand(string.Format("t{0}", newGreenLedStatus), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        // Waits for that acknowledgement, for cancellation, or for 10 s of
                        // silence.
                        while (!this.greenStatusSet && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SetGreenStatusLightOn cancelled", "SetGreenStatusLightOn");
                                return;
                            }
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished turning Green status light {0}", on ? "On" : "Off"), "SetGreenStatusLightOn");
        }

        /// <summary>
        /// Turn the Red status light On or Off
        /// </summary>
        /// <param name="on">True to turn on</param>
        /// <returns>Async Task</returns>
        public async Task SetRedStatusLightOn(bool on, CancellationTokenSource cancelToken)
        {
            // Unlike the other two LED setters, this one has no cache check and reads no status,
            // so o1 or o0 is always sent.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Turning Red status light {0}", on ? "On" : "Off"), "SetRedStatusLightOn");

            // Cleared before sending; a StatusLedRed: line sets it again.
            this.redStatusSet = false;

            // Send command to Set Status Red, o1 command for true, o0 for false
            int newRedLedStatus = on ? 1 : 0;
            await this.SendMicroCommand(string.Format("o{0}", newRedLedStatus), cancelToken);

            // Waits for the StatusLedRed: acknowledgement, for cancellation, or for 10 s of
            // silence.
            await Task.Factory.StartNew(
                    () =>
                    {
                        while (!this.redStatusSet && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SetRedStatusLightOn cancelled", "SetRedStatusLightOn");
                                return;
                            }
                        }
                    });

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished turning Red status light {0}", on ? "On" : "Off"), "SetRedStatusLightOn");
        }

        /// <summary>
        /// Turn the LEDs lights On or Off
        /// </summary>
        /// <param name="illumination">Illumiation level, 0 - 100</param>
        /// <returns>Async Task</returns>
        public async Task SetIllumination(int illumination, CancellationTokenSource cancelToken)
        {
            // The level is not range-checked here. It is sent as decimal text after l, so 40 sends
            // "l40".
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Setting illumiation to {0}", illumination), "SetIllumination");

            // Cleared before the cache check, so only an IllLed: line that arrives after this
            // point ends the wait.
            this.illuminationSet = false;
            // Reads the status first when nothing is cached, so the comparison below has a value
            // to use.
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, illumination is already same as requested value
            if (this.illuminationValue == illumination)
            {
                this.illuminationSet = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Illumiation already set to {0}", illumination), "SetIllumination");
            }
            else
            {
                // Send command to set illumination, l command
                await this.SendMicroCommand(string.Format("l{0}", illumination), cancelToken);


                // The IllLed: acknowledgement also overwrites the cached level with the value the
                // device reports, not with the value requested.
                await Task.Factory.StartNew(
                    () =>
                    {
                        while (!this.illuminationSet && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SetIllumination cancelled", "SetIllumination");
                                return;
                            }
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished setting illumiation to {0}", illumination), "SetIllumination");
        }

        /// <summary>
        /// Enable/Disable Cassette stepper Sleep after a Go command 
        /// </summary>
        /// <param name="sleep">True to sleep</param>
        /// <returns>Async Task</returns>
        public async Task SetCassetteSleepAfterGo(bool sleep, CancellationTokenSource cancelToken)
        {
            // Sends m1 or m0 unless the cached setting already matches, then waits for an
            // SsleepAfterGo: line.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("{0} cassette sleep after go", sleep ? "Enabling" : "Disabling"), "SetCassetteSleepAfterGo");

            // Cleared before the cache check, so a stale acknowledgement cannot end the wait.
            this.cassetteSleepAfterGoSet = false;
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, cassette sleep after go is already same as requested value
            if (this.cassetteStepperSleepAfterGo == sleep)
            {
                this.cassetteSleepAfterGoSet = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Cassette sleep after go is already {0}", sleep ? "Enabled" : "Disabled"), "SetCassetteSleepAfterGo");
            }
            else
            {
                // Send command Sleep after go, m
                int newSleepStatus = sleep ? 1 : 0;
                // Only the number after m changes between enabling and disabling.
                await this.SendMicroCommand(string.Format("m{0}", newSleepStatus), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        while (!this.cassetteSleepAfterGoSet && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SetCassetteSleepAfterGo cancelled", "SetCassetteSleepAfterGo");
                                return;
                            }
                        }

                        // The cache takes the requested value only when the acknowledgement
                        // arrived. After a timeout or a cancellation it keeps the old value, so
                        // the next call sends the command again.
                        if (this.cassetteSleepAfterGoSet)
                        {
                            this.cassetteStepperSleepAfterGo = sleep;
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished {0} cassette sleep after go", sleep ? "Enabling" : "Disabling"), "SetCassetteSleepAfterGo");
        }

        /// <summary>
        /// Enable/Disable Camera Sleep after a Go command 
        /// </summary>
        /// <param name="sleep">True to sleep</param>
        /// <returns>Async Task</returns>
        public async Task SetCameraSleepAfterGo(bool sleep, CancellationTokenSource cancelToken)
        {
            // Sends n1 or n0 unless the cached setting already matches, then waits for an
            // LsleepAfterGo: line.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("{0} camera sleep after go", sleep ? "Enabling" : "Disabling"), "SetCameraSleepAfterGo");

            // Cleared before the cache check, so a stale acknowledgement cannot end the wait.
            this.cameraSleepAfterGoSet = false;
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, camera sleep after go is already same as requested value
            if (this.cameraAccuatorSleepAfterGo == sleep)
            {
                this.cameraSleepAfterGoSet = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Camera sleep after go is already {0}", sleep ? "Enabled" : "Disabled"), "SetCameraSleepAfterGo");
            }
            else
            {
                // Send command Sleep after go, n
                int newSleepStatus = sleep ? 1 : 0;
                // Only the number after n changes between enabling and disabling.
                await this.SendMicroCommand(string.Format("n{0}", newSleepStatus), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        while (!this.cameraSleepAfterGoSet && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SetCameraSleepAfterGo cancelled", "SetCameraSleepAfterGo");
                                return;
                            }
                        }

                        // The cache changes only when the acknowledgement was seen, so an
                        // unanswered request is sent again on the next call.
                        if (this.cameraSleepAfterGoSet)
                        {
                            this.cameraAccuatorSleepAfterGo = sleep;
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished {0} camera sleep after go", sleep ? "Enabling" : "Disabling"), "SetCameraSleepAfterGo");
        }

        /// <summary>
        /// Enable/Disable Cassette stepper Sleeping now
        /// </summary>
        public async Task SleepCassetteStepper(bool sleep, CancellationTokenSource cancelToken)
        {
            // Sends k1 to sleep the cassette stepper or k0 to wake it, unless the cache already
            // matches, then waits for a SleepMotorS: line.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("{0} cassette stepper", sleep ? "Sleeping" : "Activating"), "SleepCassetteStepper");

            // Cleared before the cache check, so a stale acknowledgement cannot end the wait.
            this.cassetteSleepStepperComplete = false;
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, cassette stepper sleep is already same as requested value
            if (this.cassetteStepperSleeping == sleep)
            {
                this.cassetteSleepStepperComplete = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Cassette stepper is already {0} ", sleep ? "Sleeping" : "Activated"), "SleepCassetteStepper");
            }
            else
            {
                // Send command Sleep Now, k
                int newSleepStatus = sleep ? 1 : 0;
                await this.SendMicroCommand(string.Format("k{0}", newSleepStatus), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        while (!this.cassetteSleepStepperComplete && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SleepCassetteStepper cancelled", "SleepCassetteStepper");
                                return;
                            }
                        }

                        // The cache is updated only after acknowledgement; Disconnect's shutdown
                        // call depends on this cache to decide whether to send at all.
                        if (this.cassetteSleepStepperComplete)
                        {
                            this.cassetteStepperSleeping = sleep;
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished {0} cassette stepper", sleep ? "Sleeping" : "Activating"), "SleepCassetteStepper");
        }

        /// <summary>
        /// Enable/Disable Camera Sleeping now
        /// </summary>
        public async Task SleepCameraAcctuator(bool sleep, CancellationTokenSource cancelToken)
        {
            // Sends j1 to sleep the camera actuator or j0 to wake it, unless the cache already
            // matches, then waits for a SleepMotorL: line.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("{0} camera accutator", sleep ? "Sleeping" : "Activating"), "SleepCameraAcctuator");

            // Cleared before the cache check, so a stale acknowledgement cannot end the wait.
            this.cameraSleepAccuatorComplete = false;
            if (this.lastStatus == null)
            {
                await this.GetStatus(cancelToken);
            }

            // Nothing to do, camera sleep is already same as requested value
            if (this.cameraAccuatorSleeping == sleep)
            {
                this.cameraSleepAccuatorComplete = true;
                MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Camera accutator is already {0} ", sleep ? "Sleeping" : "Activated"), "SleepCameraAcctuator");
            }
            else
            {
                // Send command Sleep Now Camera, j
                int newSleepStatus = sleep ? 1 : 0;
                await this.SendMicroCommand(string.Format("j{0}", newSleepStatus), cancelToken);

                await Task.Factory.StartNew(
                    () =>
                    {
                        while (!this.cameraSleepAccuatorComplete && !this.ComMessageTimeout())
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SleepCameraAcctuator cancelled", "SleepCameraAcctuator");
                                return;
                            }
                        }

                        // The cache is updated only after acknowledgement, so an unanswered
                        // request is sent again on the next call.
                        if (this.cameraSleepAccuatorComplete)
                        {
                            this.cameraAccuatorSleeping = sleep;
                        }
                    });
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished {0} camera accutator", sleep ? "Sleeping" : "Activating"), "SleepCameraAcctuator");
        }

        /// <summary>
        /// Stops the Micro-I motion
        /// </summary>
        public async Task EmergencyStop()
        {
            // Sends e and waits for an "Emergency Stop" line; the movement methods call this on
            // cancellation and wait for it.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Stopping the MICRO-I"), "EmergencyStop");

            this.emergencyStopComplete = false;
            // A null token is passed, so the stop is still sent when the caller's token is already
            // cancelled, which is exactly when the movement methods call it.
            await this.SendMicroCommand(string.Format("e"), null);

            // This wait has no cancellation check; it ends only on the confirmation line or after
            // 10 s of silence.
            await Task.Factory.StartNew(
                () =>
                    {
                        while (!this.emergencyStopComplete && !this.ComMessageTimeout())
                        {
                            // Wait;
                        }
                    });

            // Without confirmation, a one-step forward cassette move is sent, and that move waits
            // in turn for Finished GO or a timeout.
            if (!this.emergencyStopComplete)
            {
                await this.CassetteGoForward(1, null);
            }

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Format("Finished stopping the MICRO-I"), "EmergencyStop");
        }

        #endregion

        /// <summary>
        /// Gets an IEnumerable list of com ports
        /// </summary>
        /// <returns>Async Task</returns>
        private async Task<IEnumerable<string>> GetPorts()
        {
            // Runs the port listing on a pool thread and logs every name it returns.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "Searching for COM Ports", "GetPorts");
            var comPorts = await Task<IEnumerable<string>>.Factory.StartNew(() =>
                {
                    // Enumerable.Reverse is deferred, so the sequence is enumerated once for
                    // logging here and again when FindMicroi walks it.
                    var result = SerialPortWrapper.Instance.GetPortNames().Reverse();
                    MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "COM Ports found:", "GetPorts");
                    foreach (string comPortFound in result)
                    {
                        MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, comPortFound, "GetPorts");
                    }

                    return result;
                });

            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, "COM Port search completed", "GetPorts");

            return comPorts;
        }

        /// <summary>
        /// Checks each COM port for the Micro-I
        /// </summary>
        /// <returns>A Task</returns>
        private async Task<ISerialPortIo> FindMicroi(IEnumerable<string> ports)
        {
            // Probes each port at each baud rate in turn: 57600 then 115200 on the first port,
            // then both on the next port. The first pair that answers wins.
            return await Task<ISerialPortIo>.Factory.StartNew(() =>
                {
                    foreach (string port in ports)
                    {
                          foreach (var baudRate in this.baudRates)
                        {
                            try
                            {
                                bool microFound = false;
                                // The probe port is disposed when the using block ends, so it is
                                // closed before the same port is opened again below.
                                using (ISerialPortIo serialPort = SetupSerialPort(port, baudRate))
                                {
                                    if (serialPort.IsOpen)
                                    {
                                       // "s" is the probe command; nothing is written when the
                                       // port did not open.
                                       serialPort.WriteLine("s");
                                    }

                                    // A one-second pause gives the device time to reply before the
                                    // read.
                                    Task.Delay(TimeSpan.FromSeconds(1.0)).Wait();

                                    // When no line arrives this read throws, and the catch below
                                    // moves the search on to the next baud rate.
                                    string serialPortString = serialPort.ReadLine();

                                    if (serialPortString.StartsWith(MicroReceiveStringNotMuch, StringComparison.OrdinalIgnoreCase))
                                    {
                                        //Found it!
                                        microFound = true;
                                    }
                                }

                                if (microFound)
                                {
                                    // A fresh port is opened with the same settings, because the
                                    // probe port was disposed above. The caller owns it: Connect
                                    // stores it and Disconnect disposes it.
                                    return SetupSerialPort(port, baudRate);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Null when every port and baud rate pair failed or threw, including when no
                    // ports are listed.
                    return null;
                });
        }

        /// <summary>
        /// Reads a line from the com port
        /// </summary>
        /// <returns>Data read</returns>
        private string ReadLine()
        {
            // Returns an empty string when nothing was read; RecievedDataAsync ignores empty
            // input.
            string data = string.Empty;
            try
            {
                // The lock keeps Disconnect from disposing the port mid-read and keeps a write
                // from interleaving with the read.
                lock (microSyncLock)
                {
                    // A missing or closed port ends the read loop on its next check.
                    if (this.ComPort == null || this.ComPort.IsOpen == false)
                    {
                        this.continueReading = false;
                    }
                    else if (this.ComPort.BytesToRead > 0)
                    {
                        // Reading only when bytes are waiting means an idle port returns at once
                        // instead of blocking; a partial line can still block until the port's
                        // read timeout.
                        data = this.ComPort.ReadLine();
                    }
                }
            }
            catch (TimeoutException)
            {
                // Timeout nothing to do
            }
            catch (Exception)
            {
                // Other errors end the loop only when the port is gone or closed; on a live port
                // the next pass simply tries again.
                if (this.ComPort == null || this.ComPort.IsOpen == false)
                {
                    this.continueReading = false;
                }
            }

            return data;
        }

        /// <summary>
        /// Continously read the com port till told to stop
        /// </summary>
        private void ContinouslyReadLine()
        {
            // Each line is handled fully before the next read, so replies are processed in arrival
            // order, and idle passes return at once.
            while (this.continueReading)
            {
                // Every pass hands on the result, including the empty string returned when nothing
                // was read.
                this.RecievedDataAsync(this.ReadLine());
            }

            // Logged once, when continueReading has become false.
            MessageLog.Instance.LogMessage(GetType(), MessageType.Diagnostic, string.Concat("ContiouslyReadLine() stopped"), "ContinouslyReadLine");
        }

        /// <summary>
        /// Each received line is handled on the read thread, one after another in the order
        /// received, so a reply such as the status is collected whole before its closing line is
        /// seen. Every flag below is set here and polled by the wait loops in the public methods.
        /// </summary>
        private void RecievedDataAsync(string data)
        {
            {
                // Empty results from idle reads are dropped here, so they neither refresh the
                // timeout clock nor reach the buffer.
                if (!string.IsNullOrWhiteSpace(data))
                {
                    // Non-blank lines refresh this time, as does SendMicroCommand. ComMessageTimeout
                    // measures from here, so every wait loop gives up after 10 s with no line since
                    // its command was sent or since the last line received.
                    this.LastComMessageTime = DateTime.Now;

                    string incomingLine = null;
                    string lastLine = data;
                    StringBuilder allData = new StringBuilder();

                    // The incoming line is copied into a one-line builder that ends with a
                    // newline; this is the text appended to the shared response buffer.
                    incomingLine = lastLine;
                    allData.AppendLine(incomingLine);

                    // Tested apart from the chain below, so a Finished GO line also goes through
                    // the other checks.
                    if (incomingLine.StartsWith("Finished GO", StringComparison.OrdinalIgnoreCase))
                    {
                        this.finishedGo = true;
                    }

                    // Also tested apart from the chain below, so this check runs for every line.
                    if (incomingLine.StartsWith("Emergency Stop", StringComparison.OrdinalIgnoreCase))
                    {
                        this.emergencyStopComplete = true;
                    }

                    // S0 and S1 each count one cassette step during a move.
                    if (incomingLine.Equals("S0") || incomingLine.Equals("S1"))
                    {
                        this.stepperStepCount += 1;
                    }
                    else if (incomingLine.Equals("L0") || incomingLine.Equals("L1") || incomingLine.StartsWith("End3LinAct:", StringComparison.OrdinalIgnoreCase) || incomingLine.StartsWith("HitEndSwitchL:", StringComparison.OrdinalIgnoreCase))
                    {
                        // L0 and L1 each count one camera step during a move.
                        if (incomingLine.Equals("L0") || incomingLine.Equals("L1"))
                        {
                            this.accuatorStepCount += 1;
                        }

                        // For example, "L0" sets home true, "L1" sets it false, "End3LinAct: 0"
                        // sets it true, "End3LinAct: 1" sets it false, and any HitEndSwitchL: line
                        // sets it true.
                        this.cameraIsHome = incomingLine.Equals("L0") || incomingLine.Equals("End3LinAct: 0") || incomingLine.StartsWith("HitEndSwitchL:", StringComparison.OrdinalIgnoreCase);
                    }
                    else if (incomingLine.StartsWith("IllLed:", StringComparison.OrdinalIgnoreCase))
                    {
                        // "IllLed: 40" splits on spaces into ["IllLed:", "40"], giving 40. An
                        // unparsable token gives 0, and a line with no second token leaves the
                        // cache unchanged.
                        string[] sections = incomingLine.Split(' ');
                        if (sections.Length > 1)
                        {
                            int.TryParse(sections[1], out this.illuminationValue);
                        }

                        // The acknowledgement is set even when no level could be read from the
                        // line.
                        this.illuminationSet = true;
                    }
                    else if (incomingLine.StartsWith("Info: Config: Magic:", StringComparison.OrdinalIgnoreCase))
                    {
                        // The end of the status reply; lines before it have already been added to
                        // the buffer by earlier passes.
                        this.statusLoadComplete = true;
                    }
                    else if (incomingLine.StartsWith("SsleepAfterGo:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.cassetteSleepAfterGoSet = true;
                    }
                    else if (incomingLine.StartsWith("LsleepAfterGo:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.cameraSleepAfterGoSet = true;
                    }
                    else if (incomingLine.StartsWith("SleepMotorS:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.cassetteSleepStepperComplete = true;
                    }
                    else if (incomingLine.StartsWith("SleepMotorL:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.cameraSleepAccuatorComplete = true;
                    }
                    else if (incomingLine.StartsWith("StatusLed:", StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, "StatusLed: 1" gives true and "StatusLed: 0" gives false;
                        // only the ending ": 1" counts.
                        this.greenLedOn = incomingLine.EndsWith(": 1");
                        this.greenStatusSet = true;
                    }
                    else if (incomingLine.StartsWith("StatusLedGreen:", StringComparison.OrdinalIgnoreCase))
                    {
                        // The same ": 1" test as above, applied to StatusLedGreen: lines.
                        this.blueLedOn = incomingLine.EndsWith(": 1");
                        this.blueStatusSet = true;
                    }
                    else if (incomingLine.StartsWith("StatusLedRed:", StringComparison.OrdinalIgnoreCase))
                    {
                        // The same ": 1" test, applied to StatusLedRed: lines.
                        this.redLedOn = incomingLine.EndsWith(": 1");
                        this.redStatusSet = true;
                    }

                    // SendMicroCommand sets the buffer to null, so the first line after a command
                    // creates it again.
                    if (this.sbResponse == null)
                    {
                        this.sbResponse = new StringBuilder();
                    }

                    // AppendLine on text that already ends in a newline leaves a blank line after
                    // each entry; ParseStatus skips blank lines.
                    this.sbResponse.AppendLine(allData.ToString());
                }
            }
        }

        /// <summary>
        /// Set true just before the read thread starts; cleared by StopPortReadThread, or by
        /// ReadLine when the port is missing or closed.
        /// </summary>
        private bool continueReading;
        /// <summary>
        /// The reading thread started by StartPortReadThread; Disconnect stops it through
        /// continueReading, not through this reference.
        /// </summary>
        private Thread readThread;
        /// <summary>
        /// Starts one reader for the current port. A thread made with new Thread is a foreground
        /// thread by default, so it keeps the process alive until the flag is cleared.
        /// </summary>
        private void StartPortReadThread()
        {
            if (this.ComPort != null)
            {
                // The thread name carries the port name, so the reader for a given port can be
                // picked out.
                Thread thread = new Thread(this.ContinouslyReadLine) { Name = "SerialReadStringLine " + this.ComPort.PortName };
                this.readThread = thread;
                // The flag is set before Start, so the loop does not see false and exit at once.
                this.continueReading = true;
                this.readThread.Start();
            }
        }

        /// <summary>
        /// Only clears the flag and does not wait; the loop ends after its current pass.
        /// </summary>
        private void StopPortReadThread()
        {
            this.continueReading = false;
        }

        private double SecondsSinceLastComMessage()
        {
            // Measures from the last command sent or the last non-blank line received, whichever
            // is later.
            return (DateTime.Now - this.LastComMessageTime).TotalSeconds;
        }

        /// <summary>
        /// Every wait loop polls this on each pass, so the 10 s limit restarts whenever any line
        /// arrives.
        /// </summary>
        private bool ComMessageTimeout()
        {
            // More than 10 s since the last command sent or non-blank line counts as a timeout.
            return this.SecondsSinceLastComMessage() > this.secondsToWaitForComMessage;
        }

        /// <summary>
        /// Builds the port configuration from the class constants; the probe and the final port
        /// both use it, so their settings match apart from the baud rate.
        /// </summary>
        private static ISerialPortIo SetupSerialPort(string portName, int baudRate)
        {
            SerialPortConfig config = new SerialPortConfig(
                portName,
                baudRate,
                LanviZa.MicroController.Kamahi.MicroController.dataBits,
                LanviZa.MicroController.Kamahi.MicroController.stopBits,
                LanviZa.MicroController.Kamahi.MicroController.parity,
                false,
                false,
                500,
                500);
            // The port is created through the shared wrapper; FindMicroi reads IsOpen afterwards
            // to see whether it opened.
            return SerialPortWrapper.Instance.Setup(config);
        }

        /// <summary>
        /// Sends command to the Micro-I
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <returns>Task</returns>
        private async Task SendMicroCommand(string command, CancellationTokenSource cancelToken)
        {
            // Writes one command line and then returns; it does not wait for a reply, since the
            // callers poll for acknowledgement flags.
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Diagnostic, string.Format("Sending command to Micro-I: {0}", command), "SendMicroCommand");

            // A cancelled request returns without writing and without resetting the buffer or the
            // clock; the caller's wait loop then sees the cancellation on its first check.
            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "MicroController.SendMicroCommand cancelled", "SendMicroCommand");
                return;
            }

            // The response buffer is reset before writing, so replies are collected only from this
            // command onward, and the wait for them is timed from this send.
            this.sbResponse = null;
            this.LastComMessageTime = DateTime.Now;

            // The write runs on a pool thread under the port lock, so it does not interleave with
            // the read thread's ReadLine.
            await Task.Factory.StartNew(
                () =>
                    {
                        lock (microSyncLock)
                        {
                            if (this.ComPort != null)
                            {
                                // Unsent output is dropped first, so the new command is not queued
                                // behind older bytes.
                                this.ComPort.DiscardOutBuffer();

                                // On a closed port nothing is written, and the caller's wait then
                                // runs out after 10 s.
                                if (this.ComPort.IsOpen)
                                {
                                    this.ComPort.WriteLine(command);
                                }
                            }
                        }
                    });

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Diagnostic, string.Format("Finished sending command to Micro-I: {0}", command), "SendMicroCommand");
        }

        /// <summary>
        /// Turns the buffered reply into a status object; a blank or null buffer gives null.
        /// </summary>
        private async Task<MicroControllerStatus> ParseStatus(string status)
        {
            if (string.IsNullOrWhiteSpace(status))
            {
                return null;
            }

            // The parse runs on a pool thread; each line is matched by its prefix, and the line's
            // space-separated tokens are read by position.
            return await Task<MicroControllerStatus>.Factory.StartNew(() =>
                {
                    // Read status
                    string[] statusLines = Regex.Split(status, "\r\n|\r|\n");
                    // These defaults remain when a matching line is missing or malformed: version
                    // -1, temperature double.MinValue, empty name and serial, all flags false,
                    // illumination 0.
                    int microiVersion = -1;
                    string microiName = string.Empty;
                    double tempC = double.MinValue;
                    string cameraSerial = string.Empty;
                    bool cassetteHome = false;
                    bool cassetteSleepAfterGo = false;
                    bool cameraSleepAfterGo = false;
                    bool cassetteSleeping = false;
                    bool cameraAccuatorSleeping = false;
                    bool blueLedOn = false;
                    bool greenLedOn = false;
                    int illuminationLedValue = 0;
                    // Line order does not matter; a later matching line overwrites values set by
                    // an earlier one.
                    for (int entryIndex = 0; entryIndex < statusLines.Length; entryIndex++)
                    {
                        string line = statusLines[entryIndex];
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            // Early part of status, SVN Version
                            if (line.StartsWith(this.infoMarker + "(SVN version "))
                            {
                                // Remove the Info:, since its always at the front of
                                // relevant settings
                                line = line.Remove(0, this.infoMarker.Length);

                                // Split the sentance by spaces
                                string[] commandArgs = line.Split(' ');

                                // There should be exactly 3 entries when we split the line
                                if (commandArgs.Length == 3)
                                {
                                    // For example, "Info: (SVN version 512)" becomes "(SVN version
                                    // 512)", which splits into three tokens; the third, "512)",
                                    // loses its bracket and parses as 512.
                                    string strMicroIVersion = commandArgs[2].Replace(")", string.Empty).Trim();
                                    int localMicroiVersion = -1;
                                    if (int.TryParse(strMicroIVersion, out localMicroiVersion))
                                    {
                                        microiVersion = localMicroiVersion;
                                    }
                                }
                            }
                            else if (line.StartsWith(this.infoMarker + "Name: "))
                            {
                                // The marker is not removed on this branch, so "Info:" and "Name:"
                                // are the first two tokens and the name is the fifth of exactly
                                // five.
                                string[] commandArgs = line.Split(' ');
                                if (commandArgs.Length == 5)
                                {
                                    microiName = commandArgs[4].Trim();
                                }
                            }
                            else if (line.StartsWith(this.infoMarker + "LinAct "))
                            {
                                // Remove the Info:, since its always at the front of
                                // relevant settings
                                line = line.Remove(0, this.infoMarker.Length);

                                // Split the sentance by spaces
                                string[] commandArgs = line.Split(' ');

                                // There should be at least 11 entries when we split the line
                                if (commandArgs.Length >= 11)
                                {
                                    //Info: L1 1 Info: LinAct 0 Hole 0, SawLimit: 0 CCL2 1 CC2 0
                                    cameraSleepAfterGo = string.Equals(commandArgs[8], "1");
                                    // Indexes count from the first token after the marker is
                                    // removed: the ninth token gives the camera setting and the
                                    // eleventh the cassette setting, each true only when it is
                                    // exactly "1".
                                    cassetteSleepAfterGo = string.Equals(commandArgs[10], "1");
                                }
                            }
                            else if (line.StartsWith(infoMarker + "Stepper "))
                            {
                                // Remove the Info:, since its always at the front of
                                // relevant settings
                                line = line.Remove(0, this.infoMarker.Length);

                                // Split the sentance by spaces
                                string[] commandArgs = line.Split(' ');

                                // There should be at least 11 entries when we split the line
                                if (commandArgs.Length >= 11)
                                {
                                    //S0 0 Info: Stepper 0 Hole 1, SawLimit: 0 CC2 0
                                    cameraAccuatorSleeping = string.Equals(commandArgs[8], "1");
                                    // The same positions are used as for the LinAct line: the
                                    // ninth token gives the actuator sleeping state and the
                                    // eleventh the cassette sleeping state.
                                    cassetteSleeping = string.Equals(commandArgs[10], "1");
                                }
                            }
                            else if (line.StartsWith(infoMarker + "StatusLed: "))
                            {
                                // Remove the Info:, since its always at the front of
                                // relevant settings
                                line = line.Remove(0, this.infoMarker.Length);

                                // Split the sentance by spaces
                                string[] commandArgs = line.Split(' ');
                                
                                // There should be at least 6 entries when we split the line
                                if (commandArgs.Length >= 6)
                                {
                                    //Info: StatusLed: 0, StatusLedGreen: 0, StatusLedRed: 1, illumination 10
                                    
                                    //Red led 0 = off, 1 = on

                                    blueLedOn = string.Equals(commandArgs[1], "1");
                                    // After the marker is removed, the second and fourth tokens
                                    // must be exactly "1" to count as on.
                                    greenLedOn = string.Equals(commandArgs[3], "1");
                                    // The sixth token is the illumination level; when it does not
                                    // parse, the value becomes 0.
                                    int.TryParse(commandArgs[5], out illuminationLedValue);
                                }
                            }
                            else if (line.StartsWith(infoMarker + "DS18B20: "))
                            {
                                // Split the sentance by spaces
                                string[] commandArgs = line.Split(' ');

                                // There should be exactly 8 entries when we split the line
                                if (commandArgs.Length == 8)
                                {
                                    // The marker is kept on this branch, and the line needs
                                    // exactly eight tokens; the sixth is the temperature, parsed
                                    // with the current culture's number format.
                                    var strTemp = commandArgs[5].Trim();
                                    double localTempC = double.MinValue;
                                    if (double.TryParse(strTemp, out localTempC))
                                    {
                                        tempC = localTempC;
                                    }

                                    // The eighth token is stored as the serial, even when the
                                    // temperature did not parse.
                                    cameraSerial = commandArgs[7].Trim();
                                }
                            }
                            else if (line.StartsWith(infoMarker + "end1Stepper: "))
                            {
                                // Remove the Info:, since its always at the front of
                                // relevant settings
                                line = line.Remove(0, this.infoMarker.Length);

                                // Split the sentance by spaces
                                string[] commandArgs = line.Split(' ');

                                // There should be at least 6 entries when we split the line
                                if (commandArgs.Length >= 6)
                                {
                                    //Info: end1Stepper: end1=0, adcVal=0, hole=0, sawLimit=0, stepperEnable=0, stepperSleeping=0, stepperSleepAfterGo=0, stepperStepNumForDelta=0
                                    cassetteHome = string.Equals(commandArgs[5], "0");
                                }
                            }
                        }
                    }

                    // Version, temperature and name come from this reply, and so do the flags the
                    // setters later compare against.
                    return new MicroControllerStatus(cameraSerial, microiVersion, tempC, microiName, cassetteHome, cassetteSleepAfterGo, cameraSleepAfterGo, cassetteSleeping, cameraAccuatorSleeping, blueLedOn, greenLedOn, illuminationLedValue);
                });
        }
        

        /// <summary>
        /// Lists USB hubs and reports true only when all three expected device IDs are present.
        /// </summary>
        private static async Task<bool> FindMicroIUSBDevice()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                ManagementObjectCollection objCollection;

                // Lists the USB hubs through WMI. The search runs on a pool thread because the
                // query can be slow. A host without WMI counts as not found, so the port search
                // still runs.
                try
                {
                    using (var searcher = new ManagementObjectSearcher("Select * From Win32_USBHub"))
                    {
                        objCollection = searcher.Get();
                    }
                }
                catch (Exception ex)
                {
                    MessageLog.Instance.LogMessage(typeof(MicroController), MessageType.Diagnostic, string.Format("Micro-I USB devices could not be listed: {0}", ex.Message), "FindMicroIUSBDevice");
                    return false;
                }

                // One flag for each expected device; all three must be set for a true result.
                bool foundUSB = false;
                bool foundUSBComposite = false;
                bool foundUSBHubGeneric = false;

                foreach (var testDevice in objCollection)
                {
                    // The DeviceID property of each listed hub is compared with fixed strings.
                    string devID = (string)testDevice.GetPropertyValue("DeviceID");
                    // string.Equals with no comparison argument is ordinal and case-sensitive, so
                    // the IDs have to match exactly.
                    if (string.Equals(devID, "USB\\VID_0403&PID_6001\\A600890R") || string.Equals(devID, "USB\\VID_0403&PID_6001\\A6021M1O"))
                    {
                        // Micro-I USB Serial Device found on Development PC Windows 7 64bit, other 32 bit PC did not list this device
                        foundUSB = true;
                    }

                    if (string.Equals(devID, "USB\\VID_1BCF&PID_2C7E\\5&97A7101&0&4"))
                    {
                        foundUSBComposite = true;
                    }

                    if (string.Equals(devID, "USB\\VID_0424&PID_2512\\5&97A7101&0&1"))
                    {
                        foundUSBHubGeneric = true;
                    }
                }

                // Cleanup
                objCollection.Dispose();

                // Each of the three devices is logged as found or not found.
                MessageLog.Instance.LogMessage(typeof(MicroController), MessageType.Diagnostic, string.Format("Micro-I USB Serial {0}Found", foundUSB ? string.Empty : "Not "), "FindMicroIUSBDevice");
                MessageLog.Instance.LogMessage(typeof(MicroController), MessageType.Diagnostic, string.Format("Micro-I USB Composite Device {0}Found", foundUSBComposite ? string.Empty : "Not "), "FindMicroIUSBDevice");
                MessageLog.Instance.LogMessage(typeof(MicroController), MessageType.Diagnostic, string.Format("Micro-I Generic USB Hub {0}Found", foundUSBHubGeneric ? string.Empty : "Not "), "FindMicroIUSBDevice");

                // A false result is only logged along the way; the port search in Connect runs
                // either way.
                return foundUSB && foundUSBComposite && foundUSBHubGeneric;
            });
        }
    }
}
