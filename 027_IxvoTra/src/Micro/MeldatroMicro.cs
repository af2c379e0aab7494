/*
 * Finds a microcontroller on the serial ports, keeps a line-oriented connection to it, and turns
 * the text lines it sends into events and status data. MeldatroMicro searches on a background
 * task. It tries each port at 57600 and then 115200 baud, sends "s" and accepts a reply starting
 * with "nmu". It then reopens the port it found at the same rate, repeats that handshake, starts
 * background reading that forwards each line as an event, and sends "i". MicroInfo turns "Info: "
 * lines into fields. MircoEepromConfig holds configuration numbers and parses the "Saving config"
 * echo. The single microSerialPort field is reused by both search and open, so each step closes or
 * clears it before the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElbeRen.Async;
using System.IO.Ports;
using System.Threading;
using ElbeRen;
using ElbeRen.IO;
using LanviZa;



namespace IxvoTra.Micro {
	public class MeldatroMicro : IDisposable {

		public delegate void MeldatroMicroEventHandler(object sender, MeldatroMicroEventArgs args);
		/// <summary>
		/// The add accessor removes before it adds, so subscribing the same handler twice still
		/// calls it only once per event. The lock serialises these changes to the delegate field.
		/// </summary>
		public event MeldatroMicroEventHandler TheMeldatroMicroEventHandler {
			add {
				lock (eventLock) {
					meldatroMicroEventHandler -= value;
					meldatroMicroEventHandler += value;
				}
			}
			remove {
				lock (eventLock) {
					meldatroMicroEventHandler -= value;
				}
			}
		}

		/// <summary>
		/// Handlers run on the raising thread: the search task for connect and fault events, and
		/// the reader's callback thread for data lines.
		/// </summary>
		private void OnMeldatroMicroEventHandler(MeldatroMicroEventArgs args) {
			if (meldatroMicroEventHandler != null) {
				meldatroMicroEventHandler(this, args);
			}
		}



		/// <summary>
		/// The object subscribes to its own event so that every event except received data lines is
		/// logged as a Debug message.
		/// </summary>
		public MeldatroMicro() {
			TheMeldatroMicroEventHandler += MeldatroMicro_TheMeldatroMicroEventHandler;
		}

		void MeldatroMicro_TheMeldatroMicroEventHandler(object sender, MeldatroMicroEventArgs args) {
			if (args.EventType != MeldatroMicroEventArgs.EventTypes.MicroRecivedDataLine)
			{
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "MeldatroMicro: " + args);
            }
		}

        private NorrotraSerialPort microSerialPort = null;          // The serial com port to use
        private const int BaudRate57K = 57600;
        private const int BaudRate115K = 115200;
        private Parity parity = Parity.None;
        
		private string microPortName = "COM4";
		/// <summary>
		/// Stays Int32.MinValue until a search succeeds; OpenMicroSerialPort uses it together with
		/// microPortName, both set at the same point in the search.
		/// </summary>
		private int theBaudRate = Int32.MinValue;
        
		/// <summary>
		/// List order is the try order, so every port is probed at 57600 before 115200.
		/// </summary>
		private readonly List<int> baudRates = new List<int>() { BaudRate57K, BaudRate115K };
        
		private int dataBits = 8;               // The number of data bits to use
        private StopBits stopBits = StopBits.One;
        
        private int microFirmwareVersion = -1;

		// these commands are send to the micro
        private const string MicroSendCommandSup = "s";
        private const string MicroSendCommandGetInfo = "i";
        private enum MicroSendCommands { SUP, GetInfo }
		/// <summary>
		/// Internal so that MicroInfo.AddDataLine can strip this prefix by its length.
		/// </summary>
		internal const string ArduinoInfoMarker = "Info: ";

		// these strings are recieved from the micro 
        private const string MicroReceiveStringNotMuch = "nmu";      // "Not much, but it works...\r\n" - we only need "Not much"
		private enum MicroReceiveCommands {NotMuch, Unknown };

		
		private MeldatroMicroEventHandler meldatroMicroEventHandler;

		private MicroInfo partialInfo;
		private MicroInfo currentInfo;
		private readonly object eventLock = new object();
		private bool runningMacroCommands;
		/// <summary>
		/// Written only by MicroAvailable; IsMicroConnected also requires it besides an open port.
		/// </summary>
		private bool microAvailable;
		/// <summary>
		/// If a handshake reply contains any of these substrings, the port counts as noisy and the
		/// search stops there.
		/// </summary>
		private readonly List<string> noisyMicroMessages = new List<string>() { "End2: 0", "End2: 1", "End1Stepper: 0", "End1Stepper: 1"};
		/// <summary>
		/// Reset to false at the start of every IsMicroThere call, so it reflects only the latest
		/// probe.
		/// </summary>
		private bool responseWasNoise;
		private MicroReceiveCommands lastMicroResponse = MicroReceiveCommands.Unknown;

		/// <summary>
		/// Returns at once; the outcome arrives later as MicroConnected, MicroDisconnected or
		/// MicroNoisyFault events.
		/// </summary>
		public void SearchAndOpenMicroOnSerialPortsAsync() {
			Async.Do(SearchAndOpenMicroOnSerialPorts);
        }

		/// <summary>
		/// Searches for Micro and after finding it tries to open that serial port
		/// </summary>
		private void SearchAndOpenMicroOnSerialPorts() {
			// Closing first frees the shared port field, which the search overwrites with each
			// probe.
			CloseMicroSerialPort();
			if (SearchForMicroOnSerialPorts()) {
				Thread.Sleep(1000);
				OpenMicroSerialPort();
				// OpenMicroSerialPort sets the field back to null when the second handshake fails,
				// so a non-null port here means it answered twice. Listeners receive
				// MicroConnected from both that method and this line.
				if (microSerialPort != null) {
					MicroAvailable(true);
				}
			} else {
				MicroAvailable(false);
                microSerialPort = null;
				
				// we did NOT find any mciro
				// however we did find something, that responded with noise, 
				// this could be a micro running a faulty program
				if (responseWasNoise) {
					OnMeldatroMicroEventHandler(new MeldatroMicroEventArgs(MeldatroMicroEventArgs.EventTypes.MicroNoisyFault));
				}
			}
		}

        /// <summary>
        /// Raises an event on every call, even when the state does not change, so repeated failures
        /// give repeated MicroDisconnected events.
        /// </summary>
        private void MicroAvailable(bool b) {
            microAvailable = b;
            if (b) { OnMeldatroMicroEventHandler(new MeldatroMicroEventArgs(MeldatroMicroEventArgs.EventTypes.MicroConnected)); } 
			else { OnMeldatroMicroEventHandler(new MeldatroMicroEventArgs(MeldatroMicroEventArgs.EventTypes.MicroDisconnected)); }
        }
        /// <summary>
        /// Look through all available serial ports to find the mMeldatro Micro
        /// The micro may be running on arbitrary baud rates. We can cycle throuh ALL baudrates
        /// and try to get a response.
        /// </summary>
        /// <returns>True if a micro was found</returns>
        private bool SearchForMicroOnSerialPorts()
        {
			MessageHandler.Instance.RaiseMessage( MessageHandler.MessageEventTypes.LowLevel, "Looking for micro on serial ports:");

			// If several ports match, the last matching one wins, because each match overwrites
			// this name.
			string usbPortName = string.Empty;
			var comPortsInfo = COMPortInfo.GetCOMPortsInfo();

		    foreach (var info in comPortsInfo)
			{
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "PortInfo: " + info.Name + " " + info.Description);

				if (!string.IsNullOrEmpty(info.Description) && info.Description.StartsWith("USB Serial Port")) {
					usbPortName = info.Name;
				}
			}
			bool returnValue = false;

			List <string> portNamesList = new List<string>(NorrotraSerialPort.GetPortNames());
			// The USB port is moved to the front of the list. Example: ports COM1, COM3, COM4 with
			// COM4 matching are tried as COM4, COM1, COM3.
			if (!string.IsNullOrEmpty(usbPortName)) {
				portNamesList.Remove(usbPortName);
				portNamesList.Insert(0, usbPortName);
			} 

			foreach (string portname in portNamesList) {
				// The loop variable shadows the theBaudRate field; the field is written only
				// through this.theBaudRate when a micro is found.
				foreach (int theBaudRate in baudRates) {
					try {
						MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Checking serial port: " + portname);
						// give the serial port client time to get going at this stage;
						Thread.Sleep(100);

                        // Each attempt builds a new port object with the same parity, data bits
                        // and stop bits and only a different name or rate.
                        microSerialPort = new NorrotraSerialPort(portname, theBaudRate, parity, dataBits, stopBits);
						microSerialPort.OpenPort();
						
						bool isMicro = IsMicroThere();
						
						// if we are a victim of a fatal bug in a micro, we may have to return normally
						// althoug the micro still is responding noisy
						if (isMicro) {


							returnValue = true;
							microPortName = portname;
							this.theBaudRate = theBaudRate;
							MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Found micro on serial port: " + portname + " baudRate: " +
															theBaudRate.ToString());
                            // The port is closed even on success; OpenMicroSerialPort reopens it
                            // later by name and rate.
                            microSerialPort.ClosePort();
							microSerialPort = null;
							// Leaves the baud-rate loop; the check after that loop then leaves the
							// port loop too.
							break;

						}
						microSerialPort.ClosePort();
                        microSerialPort = null;
						// A noisy reply ends the whole search, so no later rates or ports are
						// tried.
						if (responseWasNoise) {
							return false;
						}
					} catch (Exception e) {
						// Any exception during open or handshake is reported here, and the loop
						// goes on with the next rate.
						MessageHandler.Instance.ExceptionOccured("Problems handling port: " + portname + " baudRate: " + theBaudRate.ToString(), e);
                        microSerialPort = null;
						returnValue = false;
					}
				}
				if (returnValue) break;
			}
			if (!returnValue) {
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "No micro found  on any serial port.");
			}
			return returnValue;
        }

		/// <summary>
		/// Check if the Meldatro Micro is on the serial port
		/// this funktion will beblocked by the read timeout, 2 sec. 
		/// The Micro has to answer to a SUP command immediately
		/// </summary>
		/// <returns>True if a Micro was found</returns>
		private bool IsMicroThere() {
			// Each call blocks at least 2 s. It can block up to about 6.2 s when the reset notice
			// forces a second read. Precondition: microSerialPort is open.
			responseWasNoise = false;
			int savedTimeout = microSerialPort.SerialReadTimeOut;
			// The timeout is raised only for the handshake and restored before either return.
			microSerialPort.SerialReadTimeOut = 2000;
			Thread.Sleep(2000);
			MicroDataSend(MicroSendCommands.SUP);
			string retData = microSerialPort.ReadLine();

			// we reset the micro upon opening the serial port, so cmd 'r' will be answered
			// with a info about this action like - "Comt: Micro has been Reset!"
			// we need to discard that info, and go ahead with the orginal initication test: the 's' command

			if (!string.IsNullOrEmpty(retData) && retData.StartsWith("Comt: ")) {
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Micro reset response: " + retData);
				Thread.Sleep(200);
				MicroDataSend(MicroSendCommands.SUP);
				retData = microSerialPort.ReadLine();
			}

			microSerialPort.SerialReadTimeOut = savedTimeout;


			if (!string.IsNullOrEmpty(retData) && retData.StartsWith(MicroReceiveStringNotMuch)) {
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Micro responded on port: " + microSerialPort);

				return true;
			} 


			// A non-empty reply that is not the handshake counts as noise only if it contains one
			// of noisyMicroMessages; other replies just fail this port.
			if (!string.IsNullOrEmpty(retData)) {
				// this micro responded with noise 
				// we will remember this, since we still need to find the fatally failed micro
				responseWasNoise = noisyMicroMessages.Any(v => retData.Contains(v));	
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, 
					string.Format("Invalid micro response: {0}  -  responseWasNoise: {1}", retData, responseWasNoise));
			}
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Micro did not respond on: " + microSerialPort);

			return false;
		}


		/// <summary>
		/// Relies on microPortName and theBaudRate from a successful search, and repeats the
		/// handshake on the reopened port.
		/// </summary>
		private void OpenMicroSerialPort() {
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Opening serial port: " + microPortName);
            microSerialPort = new NorrotraSerialPort(microPortName, theBaudRate, parity, dataBits, stopBits);
            microSerialPort.OpenPort();

            if (IsMicroThere())
            {
                // The handshake reads lines itself with ReadLine, so the line delegate and
                // background reading start only after it succeeds.
                microSerialPort.SetProcessSerialStringDataDelegate(MicroDataRecieved);
                microSerialPort.StartReading();
                Thread.Sleep(200);
                // The reply to "i" does not come back here; its lines arrive through
                // MicroDataRecieved as MicroRecivedDataLine events.
                GetMicroInfo();
                MicroAvailable(true);
                return;
            } else {
                MicroAvailable(false);
                microSerialPort.ClosePort();
				microSerialPort = null;
			
			}

            // Reached only when the handshake failed, after the port has been closed.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "No micro at serial port: " + microPortName);

        }

        private void GetMicroInfo() {
            MicroDataSend(MicroSendCommands.GetInfo);
        }
		
        /// <summary>
        /// Does nothing when no port is open. The delegate is detached before reading stops, so no
        /// lines are forwarded while the port shuts down.
        /// </summary>
        private void CloseMicroSerialPort()
        {
            if (microSerialPort != null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "Closing serial port: " + microPortName);
                if (microSerialPort != null) microSerialPort.SetProcessSerialStringDataDelegate(null);
                if (microSerialPort != null) microSerialPort.StopReading();
                if (microSerialPort != null) microSerialPort.ClosePort();
                microSerialPort = null;
			}
		}

		/// <summary>
		/// Precondition: microSerialPort is not null, since it is dereferenced at once. A closed
		/// port marks the micro unavailable, releases the port and sends nothing.
		/// </summary>
		private void MicroDataSend(MicroSendCommands aCommand){

            if (!microSerialPort.IsOpen) {
                MicroAvailable(false);
			    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SeriousWarning, "The serial port has closed.");
			    CloseMicroSerialPort();
				return;
			}

			String SendCommandData = "";
			switch (aCommand) {
				case MicroSendCommands.SUP: {
					SendCommandData = MicroSendCommandSup;
					break;
				}
				case MicroSendCommands.GetInfo:{
					SendCommandData = MicroSendCommandGetInfo;
					break;
				}
			}
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.LowLevel, "MicroDataSend: " + SendCommandData);
			microSerialPort.WriteLine(SendCommandData);
		}

        /// <summary>
        /// All three conditions must hold; a port that is open but was never confirmed by a
        /// handshake reports false.
        /// </summary>
        public bool IsMicroConnected() {
            if (microSerialPort != null && microSerialPort.IsOpen &&  microAvailable) return true;
            return false;
        }

        /// <summary>
        /// Allows the app. to send a command string to the Meldatro micro
        /// eg. SendData('m15') will move the stepper motor forward 15 steps (a well)
        /// </summary>
        /// <param name="commandString">The command string to send</param>
        public void SendData(string commandString) {
			// A null port and a closed port are both reported as a serious warning and raise
			// MicroDisconnected; only a closed port is also released.
			if (microSerialPort == null) {
				MicroAvailable(false);
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SeriousWarning, "MeldatroMicro.SendData(" + commandString + "): The serial port is null.");
				return;
			}

			if (!microSerialPort.IsOpen) {
				MicroAvailable(false);
				MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SeriousWarning, "MeldatroMicro.SendData(" + commandString + "): The serial port has closed.");
				CloseMicroSerialPort();
				return;
			}
			// The string is written as-is with WriteLine; no reply is awaited here.
			microSerialPort.WriteLine(commandString);
		}
        public void Close() {
            CloseMicroSerialPort();
        }

		/// <summary>
		/// Empty lines are dropped. Every event carries the currentInfo reference as it is at the
		/// moment the line arrives.
		/// </summary>
		private void MicroDataRecieved(string serialdata) {
			string aString = serialdata;
            if (!string.IsNullOrEmpty(aString))
            { 
                OnMeldatroMicroEventHandler(new MeldatroMicroEventArgs(MeldatroMicroEventArgs.EventTypes.MicroRecivedDataLine) { MicroInfo = currentInfo, DataLine = aString });
            }
		}

		/// <summary>
		/// Dispose and Close are the same operation: both release the port through
		/// CloseMicroSerialPort.
		/// </summary>
		public void Dispose() {
            Close();
		}
	}

	public class MeldatroMicroEventArgs : NorrotraEvent {
		/// <summary>
		/// Fixed by the constructor; MicroInfo and DataLine are plain fields meant to be set with
		/// an object initializer.
		/// </summary>
		public readonly EventTypes EventType;
		public MicroInfo MicroInfo;
		public string DataLine;

		public enum EventTypes {
			Unknown,
			MicroConnected,
			MicroDisconnected,
			MicroRecivedInfo,
			MicroRecivedDataLine,
			MicroNoisyFault	// we found a micro that responded noisy - not even 'not much'
		}

		public MeldatroMicroEventArgs( EventTypes anEventType) {
			EventType = anEventType;
		}
		/// <summary>
		/// Optional parts are added only when present: MicroInfo when not null, and DataLine when
		/// not empty.
		/// </summary>
		public override string ToString() {
			string aString = "";
			aString = aString + "Type: " + EventType.ToString();
			if (MicroInfo != null) {
				aString = aString + "MicroInfo: " + MicroInfo;
			}
			if (!string.IsNullOrEmpty(DataLine)) {
				aString = aString + " DataLine: " + DataLine;
			}
			return aString;
		}
	}

	/// <summary>
	/// Starts with -1 or "unknown" values, which mean "not yet reported", and is filled line by
	/// line through AddDataLine.
	/// </summary>
	public class MicroInfo {
        public bool IsComplete {
			get { return isComplete; }
        }

        public int FirmwareVersion {
			get { return firmwareVersion; }
		}

        public string SvnString {
			get { return svnString; }
		}

        public int LinActStepDelayUs
        {
			get { return linActStepDelayUs; }
		}

        public int StepperStepDelayUs
        {
			get { return stepperStepDelayUs; }
        }

		public int Sw2 {
			get { return sw2; }
		}
		public int Sw1 {
			get { return sw1; }
		}
		public int End3LinAct {
			get { return end3LinAct; }
		}
		public int End2 {
			get { return end2; }
		}
		public int End1Stepper {
			get { return end1Stepper; }
		}
		public string SerialNumber {
			get { return serialNumber; }
		}
		public decimal Temperature {
			get { return temperature; }
		}
		public int IllLed {
			get { return illLed; }
		}
		public bool StatusLed {
			get { return statusLed; }
		}
		public bool StatusLedGreen {
			get { return statusLedGreen; }
		}
		public bool LinActPower {
			get { return linActPower; }
		}
		public string PcbVersion {
			get { return pcbVersion; }
		}
		public string MicroAppName {
			get { return microAppName; }
		}

		public MircoEepromConfig MircoEepromConfig {
			get { return mircoEepromConfig; }
			set { mircoEepromConfig = value; }
		}

        /// <summary>
        /// Set only when a config line with a recognised token count is parsed, and never reset
        /// afterwards.
        /// </summary>
        private bool isComplete;
        private int firmwareVersion = -1;
        private string svnString;

		private int linActStepDelayUs = -1;
		private int linActStepsToGo = -1;
		private int linActPause = -1;
		private int linActDirection = -1;
		/// <summary>
		/// These flags start true and keep that value until a LinAct or Stepper line reports them.
		/// </summary>
		internal bool linActSleepAfterGo = true;
		internal bool linActSleeping = true;

		private int stepperStepDelayUs = -1;
		private int stepperStepsToGo = -1;
		private int stepperPause = -1;
		private int stepperDirection = -1;
		internal bool stepperSleepAfterGo = true;
		internal bool stepperSleeping = true;
		private bool linActPower;

		private string microAppName = "unknown";
		private string pcbVersion = "unknown";

        private bool statusLed;
        private bool statusLedGreen;
        private int illLed = -1;


		private decimal temperature;
		private string serialNumber = "unknown";

		/// <summary>
		/// AddDataLine never sets this field; it is passed on unchanged by ToMeldatroStatus.
		/// </summary>
		public IxvoTra.Camera.MicroscopeCamera.CameraTypes CameraType = IxvoTra.Camera.MicroscopeCamera.CameraTypes.Unknown;

		private int end1Stepper = -1;
		private int end2 = -1;
		private int end3LinAct = -1;
		private int sw1 = -1;
		private int sw2 = -1;

		private MircoEepromConfig mircoEepromConfig;

		/// <summary>
		/// AddDataLine never sets this field either; ToString prints it.
		/// </summary>
		public DateTime Time = DateTime.MinValue; 

		/// <summary>
		/// Lines are matched by prefix and split on single spaces, so token positions depend on
		/// exact spacing. A line with the wrong token count changes nothing, and a value that fails
		/// TryParse keeps its old value. Lines with no known prefix are ignored.
		/// </summary>
		public void AddDataLine(string tempDataString) {
			if (tempDataString.StartsWith("Info: (SVN version ")) {
				// Example: "Info: (SVN version 1234)" loses its 6-character marker, giving
				// svnString "(SVN version 1234)". That splits into 3 tokens, and "1234)" without
				// ")" parses to firmwareVersion 1234.
				tempDataString = tempDataString.Remove(0, MeldatroMicro.ArduinoInfoMarker.Length);
				// lets isolate the svn version string
				svnString = tempDataString.Trim();
				// now split the version string into a part we can convert to integer
				string[] aString = tempDataString.Split( new char[] { ' '});
				if (aString.Length == 3) {
					string sub = aString[2].Replace(")", "").Trim();
					int firmware = -1;
					if (Int32.TryParse(sub, out firmware)){
						firmwareVersion = firmware;
					}
				}
			} else if (tempDataString.StartsWith("Info: Name: ")) {
				string[] aString = tempDataString.Split(new char[] { ' ' });
				// Token 2 becomes the app name and token 4 the PCB version; the label in token 3
				// is skipped.
				if (aString.Length == 5)
				{
					microAppName = aString[2].Trim();       // Microscope_22
					pcbVersion = aString[4].Trim();         // P12
				}
			} else if (tempDataString.StartsWith("Info: LinAct stepDeayUS: " )) {
                // Info: LinAct stepDeayUS: 800 stepsToGo: 0 pause: 200 sleepAfterGo: 1 sleeping: 1 dir: -1 pow: 1
                string[] aString = tempDataString.Split(new char[] { ' ' });
				// Values sit at the odd indices 3 to 15. With the line shown above, index 3 "800"
				// becomes the step delay, index 9 "1" sets sleepAfterGo true, and index 13 "-1"
				// becomes the direction.
				if (aString.Length == 16) {
					string testString = aString[3].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						linActStepDelayUs = aInt;
					}
					if (Int32.TryParse(aString[5].Trim(), out aInt)) {
						linActStepsToGo = aInt;
					}
					if (Int32.TryParse(aString[7].Trim(), out aInt)) {
						linActPause = aInt;
					}
					if (Int32.TryParse(aString[9].Trim(), out aInt)) {
						linActSleepAfterGo = aInt > 0;
					}
					if (Int32.TryParse(aString[11].Trim(), out aInt)) {
						linActSleeping = aInt > 0;
					}
					if (Int32.TryParse(aString[13].Trim(), out aInt)) {
						linActDirection = aInt;
					}
					if (Int32.TryParse(aString[15].Trim(), out aInt)) {
						linActPower = aInt > 0;

					}
				}
			} else if (tempDataString.StartsWith("Info: Stepper stepDeayUS: ")) {
                // Info: Stepper stepDeayUS: 800 stepsToGo: 0 pause: 200 sleepAfterGo: 1 sleeping: 1 dir: -1
                string[] aString = tempDataString.Split(new char[] { ' ' });
				// Same layout as the LinAct line but two tokens shorter, because there is no power
				// value.
				if (aString.Length == 14) {
					string testString = aString[3].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						stepperStepDelayUs = aInt;
					}
					if (Int32.TryParse(aString[5].Trim(), out aInt)) {
						stepperStepsToGo = aInt;
					}
					if (Int32.TryParse(aString[7].Trim(), out aInt)) {
						stepperPause = aInt;
					}
					if (Int32.TryParse(aString[9].Trim(), out aInt)) {
						stepperSleepAfterGo = aInt > 0;
					}
					if (Int32.TryParse(aString[11].Trim(), out aInt)) {
						stepperSleeping = aInt > 0;
					}
					if (Int32.TryParse(aString[13].Trim(), out aInt)) {
						stepperDirection = aInt;
					}
				}
			} else if (tempDataString.StartsWith("Info: StatusLed: ")) {
                string[] aString = tempDataString.Split(new char[] { ' ' });
				// Two layouts are accepted. With 5 tokens, indices 2 and 4 give the status LED and
				// the illumination LED. With 7 tokens, index 4 is the green flag and the
				// illumination value moves to index 6.
				if (aString.Length == 5) {
					string testString = aString[2].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						statusLed = aInt > 0;
					}
					if (Int32.TryParse(aString[4].Trim(), out aInt)) {
						illLed = aInt;
					}
                } else if (aString.Length == 7) { // SENT: "Info: StatusLed: 1 green: 0 ILLED 0",
					string testString = aString[2].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						statusLed = aInt > 0;
					}

					testString = aString[4].Trim();
					aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						statusLedGreen = aInt > 0;
					}
					
					if (Int32.TryParse(aString[6].Trim(), out aInt)) {
						illLed = aInt;
					}
				}

			} else if (tempDataString.StartsWith("Info: DS18B20: ")) {
				string [] aString = tempDataString.Split(new char[]{' '});
				// Only lines splitting into exactly 8 tokens are read: token 5 is the temperature
				// and token 7 the serial number.
				if (aString.Length == 8) {
					// Info: DS18B20: ROM: 282DADB102000083 Temp: 26.62 SN: HYMS 0066 0133 0014
					string testString = aString[5].Trim();
					decimal aDecimal = -1;
					// decimal.TryParse uses the current culture's number format, so the decimal
					// separator of the running thread decides how the temperature text is read.
					if (decimal.TryParse(testString, out aDecimal)) {
						temperature = aDecimal;
					}
					serialNumber = aString[7].Trim();
				}
			} else if (tempDataString.StartsWith("Info: end1Stepper: ")) {
                // Info: end1Stepper: 1 End2: 1 End3LinAct: 1 sw1: 0 sw2: 0
				string [] aString = tempDataString.Split(new char[]{' '});
				// Values sit at the even indices 2 to 10, each after its label token.
				if (aString.Length == 11){
					string testString = aString[2].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						end1Stepper = aInt;
					}
					if (Int32.TryParse(aString[4].Trim(), out aInt)) {
						end2 = aInt;
					}
					if (Int32.TryParse(aString[6].Trim(), out aInt)) {
						end3LinAct = aInt;
					}
					if (Int32.TryParse(aString[8].Trim(), out aInt)) {
						sw1 = aInt;
					}
					if (Int32.TryParse(aString[10].Trim(), out aInt)) {
						sw2 = aInt;
					}
				}
			} else if (tempDataString.StartsWith("Info: Config: Magic: ")) {
                // The last command will not be sent unless there are eeprom Config values in the micro eeprom
                MircoEepromConfig aMircoEepromConfig = new MircoEepromConfig();
				string[] commandString = tempDataString.Split(new char[] { ' ' });
				// Example: the line shown below gives 10 tokens: Magic 21919, well 1 240, well 2
				// 400 and camera offset 2000. The eject offset stays int.MinValue.
				if (commandString.Length == 10) {
                    // "Info: Config: Magic: 21919 ws1 240 ws2 400 camOffs 2000"
					string testString = commandString[3].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						aMircoEepromConfig.Magic = aInt;
					}
					if (Int32.TryParse(commandString[5].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell1 = aInt;
					}
					if (Int32.TryParse(commandString[7].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell2 = aInt;
					}
					if (Int32.TryParse(commandString[9].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsCameraOffset = aInt;
					}
					mircoEepromConfig = aMircoEepromConfig;
					isComplete = true;
				}
				// The 12-token layout adds the eject offset at index 11. Any other count leaves
				// both the config and isComplete unchanged.
				if (commandString.Length == 12) {
                    // new mirco configuration, with eject offset as last value
					string testString = commandString[3].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						aMircoEepromConfig.Magic = aInt;
					}
					if (Int32.TryParse(commandString[5].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell1 = aInt;
					}
					if (Int32.TryParse(commandString[7].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell2 = aInt;
					}
					if (Int32.TryParse(commandString[9].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsCameraOffset = aInt;
					}
					if (Int32.TryParse(commandString[11].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsEjectOffset = aInt;
					}
					mircoEepromConfig = aMircoEepromConfig;
					isComplete = true;
				}
			}
		}
		/// <summary>
		/// Builds a multi-line dump of every field. A null config prints as an empty value after
		/// "Config: ".
		/// </summary>
		public override string ToString() {
			String aString = "Version: " + firmwareVersion;
			aString = aString + " MicroAppName: " + microAppName + " PcbVersion: " + pcbVersion + Environment.NewLine;
			aString = aString + "LinAct: Step delay: " + linActStepDelayUs + " [us]  steps to go: " + linActStepsToGo +
					 " pause: " + linActPause + " sleepAfterGo: " + linActSleepAfterGo + " sleeping: " + linActSleeping + " direction: " + linActDirection +
					 " power: " + linActPower + Environment.NewLine;
			aString = aString + "Stepper: Step delay: " + stepperStepDelayUs + " [us]  steps to go: " + stepperStepsToGo + " pause: " +
					 stepperPause + " sleepAfterGo: " + stepperSleepAfterGo + " sleeping: " + stepperSleeping + " direction: " + stepperDirection + Environment.NewLine;
			aString = aString + "StatusLED: " + statusLed + " StatusLEDGreen: " + statusLedGreen + " IllumLED: " + illLed;
			aString = aString + " DS18B20: Temp: " + temperature + " SN: " + serialNumber + Environment.NewLine;
			aString = aString + "Inputs: End1Stepper" + end1Stepper + " End2: " + end2 + " End3LinAct: " + end3LinAct + " Sw1: " + sw1 +
					 " Sw2: " + sw2 + Environment.NewLine;
			aString = aString + "Config: " + MircoEepromConfig + Environment.NewLine;

			aString = aString + "Time: " + Time.ToString("yyyy.MM.dd HH:mm:ss:fff");
            aString = aString + "Time: " + Time.ToString("yyyy.MM.dd HH:mm:ss:fff");
            return aString;
		}

        /// <summary>
        /// Microstatus is a part of the new API /meldatro com solution
        /// 
        /// Status of the hardware in the Meldatro microdock, and 
        /// thermo cycler. Como information, microscopy cam, 
        /// size and color.  
        /// 
        /// The api spec., specifies the key / value pairs as we 
        /// have hard coded directly in the JSON format string 
        /// </summary>
        /// <returns>An instance of MeldatroStatus filled with the needed information</returns>
        public LanviZa.MeldatroStatus ToMeldatroStatus() {
			// Only a subset is mapped. An unreported firmware version becomes the text "-1", and
			// Temperature is converted from decimal to double.
			return new LanviZa.MeldatroStatus() {
				meldatroSerial = SerialNumber,
				microFirmware = FirmwareVersion.ToString(),
				temperature = (double)Temperature,
				pcbVersion = pcbVersion,
				cameraType = CameraType.ToString()
			};
		}
	}

	/// <summary>
	/// int.MinValue in any field means that value was not parsed.
	/// </summary>
	public class MircoEepromConfig {
		public int Magic = int.MinValue;
		public int MicroStepsWell1 = int.MinValue;
		public int MicroStepsWell2 = int.MinValue;
		public int MicroStepsCameraOffset = int.MinValue;
		public int MicroStepsEjectOffset = int.MinValue;


		/// <summary>
		/// Copies all five values one by one; a null argument throws NullReferenceException.
		/// </summary>
		public MircoEepromConfig(MircoEepromConfig mircoEepromConfig) {
			Magic = mircoEepromConfig.Magic;
			MicroStepsWell1 = mircoEepromConfig.MicroStepsWell1;
			MicroStepsWell2 = mircoEepromConfig.MicroStepsWell2;
			MicroStepsCameraOffset = mircoEepromConfig.MicroStepsCameraOffset;
			MicroStepsEjectOffset = mircoEepromConfig.MicroStepsEjectOffset;
		}

		public MircoEepromConfig() {
		}

		/// <summary>
		/// Returns null when the prefix does not match or the token count is neither 13 nor 15. The
		/// prefix takes up tokens 0 to 5, so the values sit at the even indices 6 to 12, or to 14
		/// with the eject offset.
		/// </summary>
		public static MircoEepromConfig ParseFromMicroString(string aMicroString) {
			if (aMicroString.StartsWith("Saving config to EEPROM: Config: Magic: ")) {
				MircoEepromConfig aMircoEepromConfig = new MircoEepromConfig();
				string[] commandString = aMicroString.Split(new char[] { ' ' });
				if (commandString.Length == 13) {
					string testString = commandString[6].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						aMircoEepromConfig.Magic = aInt;
					}
					if (Int32.TryParse(commandString[8].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell1 = aInt;
					}
					if (Int32.TryParse(commandString[10].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell2 = aInt;
					}
					if (Int32.TryParse(commandString[12].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsCameraOffset = aInt;
					}
					return aMircoEepromConfig;
				}
                if (commandString.Length == 15) // new micro firmware
                {
					string testString = commandString[6].Trim();
					int aInt = -1;
					if (Int32.TryParse(testString, out aInt)) {
						aMircoEepromConfig.Magic = aInt;
					}
					if (Int32.TryParse(commandString[8].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell1 = aInt;
					}
					if (Int32.TryParse(commandString[10].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsWell2 = aInt;
					}
					if (Int32.TryParse(commandString[12].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsCameraOffset = aInt;
					}
					if (Int32.TryParse(commandString[14].Trim(), out aInt)) {
						aMircoEepromConfig.MicroStepsEjectOffset = aInt;
					}
					return aMircoEepromConfig;
				}
			}
			return null;
		}

		/// <summary>
		/// Prints all five values, including int.MinValue for any that were never set.
		/// </summary>
		public override string ToString() {
			return ("Magic: " + Magic) + " microStepsWell1: " + MicroStepsWell1 + " microStepsWell2: " + MicroStepsWell2 + " microStepsCameraOffset: " + MicroStepsCameraOffset + " microStepsEjectOffset: " + MicroStepsEjectOffset;
		}
	}
}
