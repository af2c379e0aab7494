/*
 * Simulates the board firmware behind a serial line. After ConnectPower, a background thread polls
 * the shared SerialBufferSimulator for input lines, and CommandReceived reads each line's first
 * character as the command letter and the rest as an optional integer. Replies are built with
 * print and println, which append to the pending output line and then close it, so one reply line
 * can come from several calls. The g, h, y and u moves run on their own tasks that step a counter
 * and report every step, while later commands on the reader thread change the pause flag, the
 * emergency stop count and the other shared state those tasks read. LED, motor and position state
 * is kept in properties that raise PropertyChanged, and the class is a process-wide singleton
 * talking to a singleton buffer.
 */
using LanviZa.Simulator.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanviZa.Simulator.Com
{
    public class MicroControllerSimulator : PropertyChangedBase
    {
        /// <summary>
        /// The one board instance, created on the first read of Instance and never replaced.
        /// </summary>
        private static MicroControllerSimulator _Instance;
        private static object instanceSyncLock = new object();

        /// <summary>
        /// Cleared by StopPortReadThread; the read loop tests it once per poll, so the thread ends
        /// only after the line it is handling.
        /// </summary>
        private bool continueReading;
        /// <summary>
        /// Replaced by each call to StartPortReadThread.
        /// </summary>
        private Thread readThread;

        private const string CommentPreFix = "Comt: ";

        #region L-DRIVE

        private bool _Lpause;

        private bool _LsleepAfterGo = true;

        private bool _LstopAtHome;

        private int _LstepDeayUS = 2000;

        /// <summary>
        /// Signed step count from 'g' or 'y'. GoMotorL turns a negative count into its absolute
        /// value in place, so after a reverse move 'i' reports a positive count.
        /// </summary>
        private long _LstepsToGo;
        /// <summary>
        /// Set by 'e' and cleared by the move that acts on it; if it is still set when a move
        /// starts, that move stops at its first step.
        /// </summary>
        private bool _EmergencyStop;
        /// <summary>
        /// Counts 'e' commands. A move records the count when it starts and stops at the first step
        /// where the count differs.
        /// </summary>
        private int emergencyStopCount;

        #endregion L-DRIVE

        #region LED's

        private bool _statusValue;
        private bool _statusValueBlue;

        private bool _statusValueRed;

        /// <summary>
        /// Illumination brightness as last set by 'l' or by StartupTest.
        /// </summary>
        private int _illLedValue;

        #endregion LED's

        #region S-DRIVE

        /// <summary>
        /// Signed step count from 'h' or 'u'; GoMotorS replaces a negative count with its absolute
        /// value in place.
        /// </summary>
        private long _SstepsToGo;

        private int _SstepDeayUS = 3000;

        private bool _Spause;

        private bool _SsleepAfterGo = true;

        private bool _SshowSw = true;

        private bool _SstopAtHome;

        /// <summary>
        /// Both drives start asleep; each move wakes its drive before the first step.
        /// </summary>
        private bool _SisSleeping = true;

        private bool _LisSleeping = true;

        private bool _Sforwards = true;

        private bool _Lforwards = true;

        /// <summary>
        /// The linear drive starts at its home end with an offset of zero.
        /// </summary>
        private bool _LAtHome = true;

        /// <summary>
        /// Zero at home and negative after reverse steps; GoMotorL clamps it at zero, so its own
        /// steps never make it positive.
        /// </summary>
        private int _LoffsetFromHome;

        /// <summary>
        /// Stepper position, changed by one for each step in either direction with no limit.
        /// </summary>
        private int _Sposition;

        #endregion S-DRIVE

        // EEPROM configuration: micro steps to well 1, to well 2, camera offset, eject offset.
        private int[] config = { 240, 400, 2000, 0 };

        private MicroControllerSimulator()
        {
        }

        /// <summary>
        /// Double-checked lock: the second null test inside the lock keeps two first callers from
        /// each creating a board.
        /// </summary>
        public static MicroControllerSimulator Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (instanceSyncLock)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new MicroControllerSimulator();
                        }
                    }
                }
                return _Instance;
            }
        }

        /// <summary>
        /// The reader starts before the LED test, so input written during the test is already being
        /// handled. The banner leaves as the single line 'Comt: Micro started: Type ? for help.'
        /// </summary>
        public void ConnectPower()
        {
            StartPortReadThread();

            StartupTest();
            print(CommentPreFix);
            print("Micro started: Type ? for help.");
            println();
        }

        /// <summary>
        /// Only asks the reader to stop; moves already running on their tasks go on until they
        /// finish.
        /// </summary>
        public void DisconnectPower()
        {
            StopPortReadThread();
        }

        #region port read thread

        /// <summary>
        /// The flag is set before Start, so the new loop does not exit on its first test.
        /// </summary>
        private void StartPortReadThread()
        {
            readThread = new Thread(ContinouslyReadLine);
            continueReading = true;
            readThread.Start();
        }

        /// <summary>
        /// Does not wait for the thread; the line it is handling is answered first.
        /// </summary>
        public void StopPortReadThread()
        {
            continueReading = false;
        }

        /// <summary>
        /// Polls with no pause, because ReadLineIn returns null at once when nothing is queued.
        /// </summary>
        private void ContinouslyReadLine()
        {
            while (continueReading)
            {
                var data = SerialBufferSimulator.Instance.ReadLineIn();
                // A null from an empty buffer is dropped by RecievedDataAsync; a line is answered
                // on this thread before the next poll.
                RecievedDataAsync(data);
            }
        }

        private void RecievedDataAsync(string data)
        {
            // Empty lines, such as the one WriteLineIn() queues when nothing is pending, are
            // dropped here.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            // Commands are answered one after another, as the firmware does; moves run on their
            // own task, so 'e' and 'p' still reach a running move.
            CommandReceived(data);
        }

        #endregion port read thread

        /// <summary>
        /// Turns all three status LEDs on, ramps the illumination up and then down with a 2 ms
        /// blocking wait per value, and ends with only statusValue on and the illumination off.
        /// </summary>
        private void StartupTest()
        {
            SetStatusLed(true);
            SetStatusLedBlue(true);
            SetStatusLedRed(true);

            // 50 values: 0, 5, ... 245.
            for (int i = 0; i < 250; i += 5)
            {
                SetIllLed(i);
                Task.Delay(2).Wait();
            }

            // 50 values: 255, 250, ... 10; the final 0 is set after the loop.
            for (int i = 255; i > 5; i -= 5)
            {
                SetIllLed(i);
                Task.Delay(2).Wait();
            }

            SetStatusLedBlue(false);
            SetStatusLedRed(false);
            SetIllLed(0);
        }

        /// <summary>
        /// Appends to the board's pending output line without ending it.
        /// </summary>
        private void print(object message)
        {
            SerialBufferSimulator.Instance.WriteOut(message);
        }

        /// <summary>
        /// Appends to the pending line, ends it and queues it for the host.
        /// </summary>
        private void println(object message)
        {
            SerialBufferSimulator.Instance.WriteLineOut(message);
        }

        private void println()
        {
            SerialBufferSimulator.Instance.WriteLineOut();
        }

        private void CommandReceived(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                return;
            }

            char[] cstring = command.ToCharArray();

            if (cstring.Length < 1)
            {
                return;
            }
            char caCmd = cstring[0];
            // number stays 0 when the rest of the line is missing or is not an integer. For
            // example, 'g-2322' gives -2322 and first echoes 'Read number:  -2322', while 'w240
            // 400 2000' does not parse and echoes nothing.
            int number = 0;

            if (cstring.Length >= 2)
            {
                if (int.TryParse(command.Substring(1), out number))
                {
                    print("Read number:  ");
                    println(number);
                }
            }

            switch (caCmd)
            {
                // 'w' saves the configuration; 'q', 'v' and 'x' are accepted but do nothing here,
                // and unknown letters also fall through with no reply.
                case 'w':
                    // Passes the raw text after 'w', because number cannot hold the
                    // space-separated values.
                    SetConfig(command.Substring(1));
                    break;

                case 'q':
                case 'v':

                case 'x':

                    break;

                case '?':
                    ShowHelp();
                    break;

                case 's':
                    println("nmu");

                    break;

                case 'i':
                    GetInfo();
                    break;

                case 'g':

                    // A move command returns as soon as its task is started; 'Finished GO' comes
                    // later from the task, after any step replies.
                    LstepsToGo = number;
                    GoMotorL();

                    break;

                case 'h':

                    SstepsToGo = number;
                    GoMotorS();

                    break;

                case 'y':
                    LstopAtHome = true;

                    LstepsToGo = number;
                    GoMotorL();
                    LstopAtHome = false;

                    break;

                case 'u':
                    SstopAtHome = true;

                    SstepsToGo = number;
                    GoMotorS();
                    SstopAtHome = false;

                    break;

                case 'd':
                    // Any integer is accepted, including zero or a negative, and is echoed back.
                    LstepDeayUS = number;

                    print("Delay set to [us]");
                    println(LstepDeayUS);

                    break;

                case 'f':
                    SstepDeayUS = number;

                    print("Delay set to [us]");
                    println(SstepDeayUS);

                    break;

                // Each 'e' stops every running move; if no move is running the flag stays set and
                // aborts the next move at its first step.
                case 'e':
                    // The flag is set before the count moves, so a running move that sees the new
                    // count and clears the flag leaves it cleared.
                    EmergencyStop = true;
                    Interlocked.Increment(ref emergencyStopCount);
                    break;

                case 'p':
                    // 'p' pauses only the linear drive: a running GoMotorL spins at its next step
                    // until 'c' clears the flag.
                    Lpause = true;
                    println("Recived PAUSE");
                    break;

                case 'c':
                    Lpause = false;
                    break;

                case 'l':
                    // There is no range check; the value is stored and echoed as given.
                    illLedValue = number;

                    SetIllLed(illLedValue);
                    print("IllLed: ");
                    println(illLedValue);

                    break;

                case 't':
                    // Any positive number turns the LED on; zero, a negative, a missing or an
                    // unparsed number turns it off, and the raw number is echoed. 'r' and 'o'
                    // follow the same rule.
                    if (number > 0)
                    {
                        SetStatusLed(true);
                    }
                    else
                    {
                        SetStatusLed(false);
                    }
                    print("StatusLed: ");
                    println(number);

                    break;

                case 'r':
                    if (number > 0)
                    {
                        SetStatusLedBlue(true);
                    }
                    else
                    {
                        SetStatusLedBlue(false);
                    }
                    print("StatusLedGreen: ");
                    println(number);

                    break;

                case 'o':
                    if (number > 0)
                    {
                        SetStatusLedRed(true);
                    }
                    else
                    {
                        SetStatusLedRed(false);
                    }
                    print("StatusLedRed: ");
                    println(number);

                    break;

                case 'n':
                    // number > 0 gives true; the echo is 1 or 0, not the typed number.
                    LsleepAfterGo = number > 0 ? true : false;
                    print("LsleepAfterGo: ");
                    println(LsleepAfterGo ? 1 : 0);

                    break;

                case 'm':
                    SsleepAfterGo = number > 0 ? true : false;
                    print("SsleepAfterGo: ");
                    println(SsleepAfterGo ? 1 : 0);

                    break;

                case 'j':
                    // Sets the sleep state at once, then blocks the reader thread for 10 ms before
                    // replying.
                    SleepMotorL(number > 0 ? true : false);
                    print("SleepMotorL: ");
                    println(number);

                    break;

                case 'k':
                    SleepMotorS(number > 0 ? true : false);
                    print("SleepMotorS: ");
                    println(number);

                    break;
            }
        }

        private void ShowHelp()
        {
            println("COMMANDS:");
            println("?  for Help");
            println("p  PAUSE");
            println("c  CONTINUE");
            println("d  stepdelay linear actuator in microseconds");
            println("f  stepdelay stepper in microseconds");

            println("g  GO linear actuator so many steps (eg g3200 or g-2322) < 0 inward, > 0 outward");
            println("h  GO stepper so many steps (eg g3200 or g-2322) > 0 cw, < 0 ccw");
            println("i  INFO get status information");
            println("s  SUP whats up always relys with 'nmu' not much.");

            println("l  illumination LED brightness 0-255 (eg l0 = off, l127 = half, bright l255 = full)");
            println("r  status blue LED 0 or 1 (0 = off, 1 = on)");
            println("t  status green LED 0 or 1 (0 = off, 1 = on)");
            println("o  status red LED 0 or 1 (0 = off, 1 = on)");

            println("n  linear actuator sleep after go 0 or 1 (0 = false, 1 = true)");
            println("m  stepper sleep after go 0 or 1 (0 = false, 1 = true)");

            println("j  linear actuator sleep 0 or 1 (0 = false, 1 = true)");
            println("k  stepper sleep 0 or 1 (0 = false, 1 = true)");

            println("y  GO linear actuator so many steps or till end switch hit (eg g3200 or g-2322) > 0 inward, < 0 outward");
            println("u  GO stepper so many steps or till end switch hit (eg g3200 or g-2322) > 0 cw, < 0 ccw");

            println("q  load configuration from eeprom");
            println("w  set configuration and write it to eeprom: wmicroStepsWell1 microStepsWell2 microStepsCameraOffset microStepsEjectOffset");

            println("e  emergency stop");
        }

        /// <summary>
        /// Replies with eight lines, each beginning 'Info: '. Power, temperature and the switches
        /// other than end3LinAct are fixed values; the last line is the configuration from
        /// ShowConfig.
        /// </summary>
        private void GetInfo()
        {
            var comment = "Info: ";
            print(comment);
            print("(SVN version ");
            print(SVNversion);
            print(")");
            println();

            print(comment);
            print("Name: ");
            print(AppName);
            print(" PCB: ");
            println(PcbVersion);

            print(comment);
            print("LinAct ");
            print("stepDeayUS: ");
            print(LstepDeayUS);
            print(" stepsToGo: ");
            print(LstepsToGo);
            print(" pause: ");
            print(Lpause ? 1 : 0);
            print(" sleepAfterGo: ");
            print(LsleepAfterGo ? 1 : 0);

            print(" sleeping: ");
            print(LisSleeping ? 1 : 0);
            print(" DIR: ");
            print(Lforwards ? 1 : 0);

            //Sensors
            print(" Power: ");
            println("1");

            print(comment);
            print("Stepper ");
            print("stepDeayUS: ");
            print(SstepDeayUS);
            print(" stepsToGo: ");
            print(SstepsToGo);
            print(" pause: ");
            print(Spause ? 1 : 0);
            print(" sleepAfterGo: ");
            print(SsleepAfterGo ? 1 : 0);
            print(" sleeping: ");
            print(SisSleeping ? 1 : 0);
            print(" DIR: ");
            println(Sforwards ? 1 : 0);

            print(comment);
            print("StatusLed: ");
            print(statusValue ? 1 : 0);
            print(" StatusLedBlue: ");
            print(statusValueBlue ? 1 : 0);
            print(" IllLed: ");
            println(illLedValue);

            print(comment);
            printSensorInfo(0);

            print(comment);
            print("end1Stepper: ");
            print(0);
            print(" end2: ");
            print(0);

            print(" end3LinAct: ");
            // Inverted: 0 while the linear drive is at home, 1 away from it.
            print(LAtHome ? 0 : 1);

            print(" sw1: ");
            print(0);
            print(" sw2: ");
            println(0);

            print(comment);
            ShowConfig();
        }

        /// <summary>
        /// Prints the configuration held in the EEPROM, each value after its label.
        /// </summary>
        private void ShowConfig()
        {
            print("Config: ");
            print("Magic: ");
            print(MAGIC);
            print(" microStepsWell1: ");
            print(config[0]);
            print(" microStepsWell2: ");
            print(config[1]);
            print(" microStepsCameraOffset: ");
            print(config[2]);
            print(" microStepsEjectOffset: ");
            print(config[3]);
            println();
        }

        /// <summary>
        /// 'w' stores "well1 well2 cameraOffset [ejectOffset]" in the EEPROM and reports the
        /// saved configuration; a line that does not parse leaves the configuration as it was.
        /// </summary>
        private void SetConfig(string values)
        {
            // 'w240 400 2000 0' arrives here as '240 400 2000 0' and splits into four parts.
            // Doubled spaces give empty parts, which fail to parse and end the call with no reply.
            string[] parts = values.Trim().Split(' ');
            // Parsing into a copy keeps config unchanged if a later part fails; with three parts,
            // the eject offset keeps its old value.
            int[] newConfig = (int[])config.Clone();
            if (parts.Length < 3 || parts.Length > 4)
            {
                return;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i], out newConfig[i]))
                {
                    return;
                }
            }
            config = newConfig;
            // The saved values follow on the same line, after this label.
            print("Saving config to EEPROM: ");
            ShowConfig();
        }

        //**** IlluminationLed ****
        private void SetIllLed(int fadeValue)
        {
            illLedValue = fadeValue;
        }

        //**** statusLed ****
        private void SetStatusLed(bool aValue)
        {
            statusValue = aValue;
        }

        //**** statusLed ****
        private void SetStatusLedBlue(bool aValue)
        {
            statusValueBlue = aValue;
        }

        //**** statusLed ****
        private void SetStatusLedRed(bool aValue)
        {
            statusValueRed = aValue;
        }

        /// <summary>
        /// Sets the flag, then blocks the calling thread for 10 ms; the motor sleep commands and
        /// both moves go through these two methods.
        /// </summary>
        private void SleepMotorS(bool sleep)
        {
            SisSleeping = sleep;
            Thread.Sleep(TimeSpan.FromMilliseconds(10));
        }

        private void SleepMotorL(bool sleep)
        {
            LisSleeping = sleep;
            Thread.Sleep(TimeSpan.FromMilliseconds(10));
        }

        private void GoMotorS()
        {
            // Read on the calling thread before the task starts, so an 'e' that arrives before the
            // task runs still stops it. -1 is used when a stop is already pending, since a count
            // incremented from zero does not match it. For example, with a count of 2 a move
            // records 2, an 'e' raises it to 3, and the next step stops the move.
            int stopCount = EmergencyStop ? -1 : Volatile.Read(ref emergencyStopCount);
            Task.Factory.StartNew(() =>
            {
                SleepMotorS(false);

                bool forwards = false;
                // Zero or a negative count takes the else branch; SstepsToGo becomes its absolute
                // value, so -5 runs five reverse steps and the property then reads 5.
                if (SstepsToGo > 0)
                {
                    forwards = true;
                }
                else
                {
                    SstepsToGo *= -1;
                    forwards = false;
                }

                for (long i = 0; i < SstepsToGo; i++)
                {
                    // A step is taken only while not paused and with no 'e' since the start; each
                    // step replies 'S0'.
                    if (!Spause && Volatile.Read(ref emergencyStopCount) == stopCount)
                    {
                        Sposition += forwards ? 1 : -1;

                        print("S");
                        println(0);
                    }
                    else
                    {
                        if (Volatile.Read(ref emergencyStopCount) != stopCount)
                        {
                            // Clearing the flag uses up the stop for every move that sees the new
                            // count; a move started later records that count and runs.
                            EmergencyStop = false;
                            println("Emergency Stop");
                            break;
                        }

                        while (Spause)
                        {
                            continue;
                        }
                    }
                }

                // The drive goes back to sleep only if SsleepAfterGo is set; 'Finished GO' is sent
                // either way, also after an emergency stop.
                if (SsleepAfterGo)
                {
                    SleepMotorS(true);
                }
                println("Finished GO");
            });
        }

        private void GoMotorL()
        {
            // Same stop rule as GoMotorS. In addition, the move tracks LoffsetFromHome and ends a
            // forward move when it reaches home.
            int stopCount = EmergencyStop ? -1 : Volatile.Read(ref emergencyStopCount);
            Task.Factory.StartNew(() =>
            {
                SleepMotorL(false);

                bool forwards = false;
                if (LstepsToGo > 0)
                {
                    Lforwards = true;
                    forwards = true;
                }
                else
                {
                    LstepsToGo *= -1;
                    Lforwards = false;
                    forwards = false;
                }

                // A forward move that starts at home takes no step and replies 'HitEndSwitchL: 0'.
                bool LastLatHome = LAtHome;
                if (forwards && LastLatHome)
                {
                    print("HitEndSwitchL: ");
                    println(0);
                }
                else
                {
                    for (long i = 0; i < LstepsToGo; i++)
                    {
                        if (!Lpause && Volatile.Read(ref emergencyStopCount) == stopCount)
                        {
                            // After 'g-5' the offset is -5; 'g10' then steps to -4, -3, -2, -1 and
                            // 0, and at 0 LAtHome is set and the reply is 'HitEndSwitchL: 5', i +
                            // 1 being the steps taken.
                            LoffsetFromHome += forwards ? 1 : -1;
                            if (LoffsetFromHome >= 0)
                            {
                                LAtHome = true;
                                LoffsetFromHome = 0;
                            }
                            else
                            {
                                LAtHome = false;
                            }

                            LastLatHome = LAtHome;

                            print("L");
                            // Each step replies 'L0' at home or 'L1' away from it.
                            println(LAtHome ? 0 : 1);

                            if (forwards && LastLatHome)
                            {
                                print("HitEndSwitchL: ");
                                println(i + 1);
                                break;
                            }
                        }
                        else
                        {
                            if (Volatile.Read(ref emergencyStopCount) != stopCount)
                            {
                                EmergencyStop = false;
                                println("Emergency Stop");
                                break;
                            }

                            // Spins on this task until 'c' clears the pause, then the loop goes on
                            // to the next index.
                            while (Lpause)
                            {
                                continue;
                            }
                        }
                    }
                }

                if (LsleepAfterGo)
                {
                    SleepMotorL(true);
                }

                println("Finished GO");
            });
        }

        /// <summary>
        /// Prints one line of fixed sensor data: the given index, the fixed temperature and the
        /// device address string.
        /// </summary>
        private void printSensorInfo(int index)
        {
            print("DS18B20: Index: ");
            print(index);
            print(" Temp: ");
            float tempC = GetTemperature();
            print(tempC);

            print(" SN: ");
            printAddress(theDeviceAddress);

            println();
        }

        private float GetTemperature()
        {
            return 24.3f;
        }

        private void printAddress(string deviceAddress)
        {
            print(string.Format("{0:0000000000000000}", deviceAddress));
        }

        #region stuff needed by applications

        /// <summary>
        /// Fixed identity values reported by 'i'; none of them change while the program runs.
        /// </summary>
        private string SVNversion
        {
            get
            {
                return
                    "1850";
            }
        }

        private string AppName
        {
            get
            {
                return
                    "MeldatroPCBDriver";
            }
        }

        private string PcbVersion
        {
            get
            {
                return
                    "2.1";
            }
        }

        private int MAGIC
        {
            get
            {
                return
                    13;
            }
        }

        private string theDeviceAddress
        {
            get { return "S!MU1A70R"; }
        }

        #endregion stuff needed by applications

        #region db data

        /// <summary>
        /// Each property below raises PropertyChanged only when its value changes, so setting the
        /// same value twice notifies once. They are set from the reader thread and the move tasks
        /// as well as by other callers.
        /// </summary>
        public bool Lpause
        {
            get { return _Lpause; }
            set
            {
                if (value != _Lpause)
                {
                    _Lpause = value;
                    RaisePropertyChanged("Lpause");
                }
            }
        }

        public bool LsleepAfterGo
        {
            get { return _LsleepAfterGo; }
            set
            {
                if (value != _LsleepAfterGo)
                {
                    _LsleepAfterGo = value;
                    RaisePropertyChanged("LsleepAfterGo");
                }
            }
        }

        public bool LstopAtHome
        {
            get { return _LstopAtHome; }
            set
            {
                if (value != _LstopAtHome)
                {
                    _LstopAtHome = value;
                    RaisePropertyChanged("LstopAtHome");
                }
            }
        }

        public int LstepDeayUS
        {
            get { return _LstepDeayUS; }
            set
            {
                if (value != _LstepDeayUS)
                {
                    _LstepDeayUS = value;
                    RaisePropertyChanged("LstepDeayUS");
                }
            }
        }

        public long LstepsToGo
        {
            get { return _LstepsToGo; }
            set
            {
                if (value != _LstepsToGo)
                {
                    _LstepsToGo = value;
                    RaisePropertyChanged("LstepsToGo");
                }
            }
        }

        /// <summary>
        /// Written by the reader thread when 'e' arrives and by a move task when it acts on the
        /// stop.
        /// </summary>
        public bool EmergencyStop
        {
            get { return _EmergencyStop; }
            set
            {
                if (value != _EmergencyStop)
                {
                    _EmergencyStop = value;
                    RaisePropertyChanged("EmergencyStop");
                }
            }
        }

        public bool statusValue
        {
            get { return _statusValue; }
            set
            {
                if (value != _statusValue)
                {
                    _statusValue = value;
                    RaisePropertyChanged("statusValue");
                }
            }
        }

        public bool statusValueBlue
        {
            get { return _statusValueBlue; }
            set
            {
                if (value != _statusValueBlue)
                {
                    _statusValueBlue = value;
                    RaisePropertyChanged("statusValueBlue");
                }
            }
        }

        public bool statusValueRed
        {
            get { return _statusValueRed; }
            set
            {
                if (value != _statusValueRed)
                {
                    _statusValueRed = value;
                    RaisePropertyChanged("statusValueRed");
                }
            }
        }

        public int illLedValue
        {
            get { return _illLedValue; }
            set
            {
                if (value != _illLedValue)
                {
                    _illLedValue = value;
                    RaisePropertyChanged("illLedValue");
                }
            }
        }

        public long SstepsToGo
        {
            get { return _SstepsToGo; }
            set
            {
                if (value != _SstepsToGo)
                {
                    _SstepsToGo = value;
                    RaisePropertyChanged("SstepsToGo");
                }
            }
        }

        public int SstepDeayUS
        {
            get { return _SstepDeayUS; }
            set
            {
                if (value != _SstepDeayUS)
                {
                    _SstepDeayUS = value;
                    RaisePropertyChanged("SstepDeayUS");
                }
            }
        }

        public bool Spause
        {
            get { return _Spause; }
            set
            {
                if (value != _Spause)
                {
                    _Spause = value;
                    RaisePropertyChanged("Spause");
                }
            }
        }

        public bool SsleepAfterGo
        {
            get { return _SsleepAfterGo; }
            set
            {
                if (value != _SsleepAfterGo)
                {
                    _SsleepAfterGo = value;
                    RaisePropertyChanged("SsleepAfterGo");
                }
            }
        }

        public bool SshowSw
        {
            get { return _SshowSw; }
            set
            {
                if (value != _SshowSw)
                {
                    _SshowSw = value;
                    RaisePropertyChanged("SshowSw");
                }
            }
        }

        public bool SstopAtHome
        {
            get { return _SstopAtHome; }
            set
            {
                if (value != _SstopAtHome)
                {
                    _SstopAtHome = value;
                    RaisePropertyChanged("SstopAtHome");
                }
            }
        }

        public bool SisSleeping
        {
            get { return _SisSleeping; }
            set
            {
                if (value != _SisSleeping)
                {
                    _SisSleeping = value;
                    RaisePropertyChanged("SisSleeping");
                }
            }
        }

        public bool LisSleeping
        {
            get { return _LisSleeping; }
            set
            {
                if (value != _LisSleeping)
                {
                    _LisSleeping = value;
                    RaisePropertyChanged("LisSleeping");
                }
            }
        }

        public bool Sforwards
        {
            get { return _Sforwards; }
            set
            {
                if (value != _Sforwards)
                {
                    _Sforwards = value;
                    RaisePropertyChanged("Sforwards");
                }
            }
        }

        public bool Lforwards
        {
            get { return _Lforwards; }
            set
            {
                if (value != _Lforwards)
                {
                    _Lforwards = value;
                    RaisePropertyChanged("Lforwards");
                }
            }
        }

        public bool LAtHome
        {
            get { return _LAtHome; }
            set
            {
                if (value != _LAtHome)
                {
                    _LAtHome = value;
                    RaisePropertyChanged("LAtHome");
                }
            }
        }

        public int LoffsetFromHome
        {
            get { return _LoffsetFromHome; }
            set
            {
                if (value != _LoffsetFromHome)
                {
                    _LoffsetFromHome = value;
                    RaisePropertyChanged("LoffsetFromHome");
                }
            }
        }

        public int Sposition
        {
            get { return _Sposition; }
            set
            {
                if (value != _Sposition)
                {
                    _Sposition = value;
                    RaisePropertyChanged("Sposition");
                }
            }
        }

        #endregion db data
    }
}
