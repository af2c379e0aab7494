/*
 * Copies everything that arrives on a serial port into three timestamped files: raw binary,
 * dash-separated hex and decoded text, without parsing frames. Construction loads the port and
 * file settings from the Settings store and creates the port without opening it. StartLogger
 * creates the files, opens the port and starts a polling worker thread. StopLogger clears the
 * shared threadLogging flag and joins the worker before it closes the files and the port.
 */
using System;
using System.Threading;
using System.IO;
using System.IO.Ports;

namespace ElbeRen.IO
{
    public class SerialPortLogger
    {
        public const string DATE_TIME_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";

        //Logger activity flag
        private bool loggerIsActive = false;

        //Logger files
        private NorrotraLogger hexLogger;
        private NorrotraLogger stringLogger;

        //Serial port
        private SerialPort comPort;
        /// <summary>
        /// Set from the settings on every construction, together with the other port fields below.
        /// </summary>
        private Parity parity;
        private int charCounter;

        //Thread Stuff
        private ThreadStart serialLoggerThreadEntryPoint;
        private Thread serialLoggerThread;
        /// <summary>
        /// Read by WorkerThread as its loop condition. StartLogger sets it and StopLogger clears
        /// it.
        /// </summary>
        private bool threadLogging;


        //Data Logging
        private FileStream binaryStream;
	    private BufferedStream binaryBufferedWriter;

        //Logger settings
        private string logFileName = "serialPort";
        private string logFilePath = ".\\";

        //Port settings
        private string portName = "COM4";
        /// <summary>
        /// These defaults are overwritten on every construction, because init calls
        /// loadSettinsFromFile, which assigns all of them in both branches.
        /// </summary>
        private int baudRate = 19200;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;

        //Settings for the read action
        private int serialReadTimeOut = 1000;

        #region construction

        public SerialPortLogger(string aLogFileName)
        {
            logFileName = aLogFileName;
            init();
            
        }

        private void init()
        {
            // An empty argument takes the else branch, which reads every value from
            // Settings.GetSettings() with no file name.
            loadSettinsFromFile("");
            //we need only a filename for the logger
            logFilePath = Path.GetDirectoryName(Path.GetFullPath(logFileName));
            logFileName = Path.GetFileNameWithoutExtension(logFileName);

            setupSerialLoggerThread();

            // Built after the settings load, so it uses the loaded values. It is opened only in
            // StartLogger.
            comPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
        }
        #endregion

        private void displayStartUpMessage()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Logging serial port: " + ToString());
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Press return to stop");
        }


        #region XMLReader
        /// <summary>
        /// Values are cast directly, so a stored setting of the wrong type throws. Enum.Parse needs
        /// member names such as None or One.
        /// </summary>
        private void loadSettinsFromFile(string fileName)  {
            if (fileName != "")  {
                logFileName = (String)(Settings.GetSettings(fileName)).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_LOG_FILENAME);
                portName = (String)(Settings.GetSettings(fileName)).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_PORT_NAME);
                baudRate = (int)(Settings.GetSettings(fileName)).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_BAUD_RATE);
                parity = (Parity)Enum.Parse(typeof(Parity), (String)(Settings.GetSettings(fileName)).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.serial_PORT_LOGGER_PARITY));
                dataBits = (int)(Settings.GetSettings(fileName)).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_DATA_BITS);
                stopBits = (StopBits)Enum.Parse(typeof(StopBits), (String)(Settings.GetSettings(fileName)).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_STOP_BITS));
            } else {
                logFileName = (String)(Settings.GetSettings()).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_LOG_FILENAME);
                portName = (String)(Settings.GetSettings()).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_PORT_NAME);
                baudRate = (int)(Settings.GetSettings()).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_BAUD_RATE);
                parity = (Parity)Enum.Parse(typeof(Parity), (String)(Settings.GetSettings()).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.serial_PORT_LOGGER_PARITY));
                dataBits = (int)(Settings.GetSettings()).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_DATA_BITS);
                stopBits = (StopBits)Enum.Parse(typeof(StopBits), (String)(Settings.GetSettings()).GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_STOP_BITS));
            }
        }
        #endregion XMLReader


        #region utilities
        private static string getTimeStampString()
        {
            string ts = System.DateTime.Now.ToString(DATE_TIME_FORMAT);
            return ts;
        }


        #endregion

        //debug function
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            // Takes the same lock as any other code locking this instance, so charCounter is never
            // updated by two threads at once.
            lock (this) {
                if (e.EventType == SerialData.Chars) {
                    ++charCounter;
                }
            }
        }

        #region public methods

        public void StartLogger()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Starting serial logger.");

            string logFileString = getTimeStampString() + "_" + logFileName;
            string logPath_and_FileName = Path.Combine(logFilePath, logFileString);
            hexLogger = new NorrotraLogger(logPath_and_FileName + "_hexLog.txt");
            // Routes messages from the hex logger to the MessageHandler as Info.
            hexLogger.SetMessageCallback(new MessageSendCallback(LogMessage));
            stringLogger = new NorrotraLogger(logPath_and_FileName + "_stringLog.txt");

            binaryStream = new FileStream(logPath_and_FileName + "_binaryLog.bin", FileMode.CreateNew );
            binaryBufferedWriter = new BufferedStream(binaryStream);

            // The writers exist before the worker starts, because it writes to them as soon as
            // bytes arrive.
            openSerialPort();
            startSerialLoggerThread();
            loggerIsActive = true;

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Serial logger started.");

            displayStartUpMessage();
        }

        private void LogMessage(string message)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, message);
        }

        public void StopLogger()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Stopping serial logger.");

            // The worker is joined before the writers and port close, so no write or read reaches
            // a closed object.
            stopSerialLoggerThread();
            loggerIsActive = false;
            binaryBufferedWriter.Close();
            binaryStream.Close();
            hexLogger.Close();
            stringLogger.Close();
            closeSerialPort();

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Serial logger stopped.");
        }

        #endregion public methods



        #region private methods

        //Initialize the logger thread
        private void setupSerialLoggerThread()
        {
            serialLoggerThreadEntryPoint = new ThreadStart(WorkerThread);

            serialLoggerThread = new Thread(serialLoggerThreadEntryPoint);

            // Name the logger thread.
            serialLoggerThread.Name = "SerialLogger";
        }

		// The thread method logs the serial port data without interrupting the port reading method
		private void WorkerThread()
		{
			// The same buffer is reused for every read. Each chunk is fully written out before the
			// next Read overwrites it.
			int bufferSize = 100;
			byte[] buf = new byte[bufferSize];
			while(threadLogging)
			{
				// Polls every 500 ms. This is also about how long StopLogger may wait in Join.
				Thread.Sleep(500);
				int bytesToRead = 0;
				// Drains everything waiting on the port before sleeping again.
				while((bytesToRead = comPort.BytesToRead)>0)//there is something to read
				{
					if (bytesToRead>bufferSize)
					{
						bytesToRead = bufferSize;
					}
					// Read returns how many bytes it actually got. That count replaces
					// bytesToRead, so only those bytes are logged.
					bytesToRead = comPort.Read(buf, 0, bytesToRead);
				
					/********* Data Log ***************/
					binaryBufferedWriter.Write(buf, 0, bytesToRead);


                    string bufferHexString = BitConverter.ToString(buf, 0, bytesToRead);

                    string bufferString = System.Text.Encoding.Default.GetString(buf, 0, bytesToRead);

					hexLogger.LogMessage(bufferHexString);
                    stringLogger.LogMessage(bufferString);
				}//while more data is available
			}
		}

        private void startSerialLoggerThread()
        {
            threadLogging = true;
            // If the thread is still running, only the flag is set again.
            if (!serialLoggerThread.IsAlive) {
                //Rebuild thread if an exception killed it
                if (serialLoggerThread.ThreadState == ThreadState.Stopped)
                    setupSerialLoggerThread();
                serialLoggerThread.Start();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Serial logger thread started.");
            }
        }

        private void stopSerialLoggerThread()
        {
            threadLogging = false;
            if (serialLoggerThread.IsAlive) {
                serialLoggerThread.Join();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Serial logger thread stopped.");
            }
        }

        private void openSerialPort()
        {
            // Set before Open, so every Read waits at most this many milliseconds.
            comPort.ReadTimeout = serialReadTimeOut;
            comPort.Open();
        }

        private void closeSerialPort()
        {
            comPort.Close();
        }

        public override string ToString()
        {
            // For example, "COM4 19200 None 8 One".
            string s = portName + " " + baudRate + " " + parity.ToString() + " " + dataBits + " " + stopBits;
            return s;
        }

        #endregion private methods
    }
}
