/*
 * Reads bytes from a NorrotraPort on a background thread and collects them in a buffer until a
 * full SamplePackage frame can be cut out. Each frame whose checksum matches is passed to ioEvent
 * subscribers and, if KeepPackageList is set, kept in a list. StartReading creates the log files
 * when logging is on, opens the port and starts the worker. StopReading stops the worker and waits
 * for it with Join, then closes the port and the log files. The worker and the caller share the
 * packageReaderActive flag, and ioEvent handlers run on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Threading;
using System.IO;

namespace ElbeRen.IO
{
    public class PackageReader
    {

        /// <summary>
        /// Used as the prefix of every log file name, so names sort in time order. Underscores keep
        /// the name free of separators such as colons, which file names may not contain.
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";

        /// <summary>
        /// Replaced through the NorrotraPort property. Whichever port is set when StartReading runs
        /// is the one opened and read by the worker.
        /// </summary>
        private NorrotraPort norrotraPort;

        /// <summary>
        /// Written only by the worker thread. It gets only packets with a matching checksum, and
        /// only while keepPackageList is true.
        /// </summary>
        private List<Interfaces.IBasePacket> packetList;

        //Read the port data in a separate thread
        private bool keepPackageList;
        /// <summary>
        /// A Thread can be started only once, so startPackageReaderThread rebuilds these three
        /// fields after the thread has stopped.
        /// </summary>
        private ThreadStart packageReaderThreadEntryPoint;
        private Thread packageReaderThread;
        /// <summary>
        /// Loop flag of WorkerThread. It is set before the thread starts and cleared before the
        /// Join.
        /// </summary>
        private bool packageReaderActive;

        //Data Logging
        private FileStream binaryStream;
        /// <summary>
        /// Wraps binaryStream and receives the raw bytes, so the binary log is an exact copy of
        /// what was read.
        /// </summary>
        private BufferedStream binaryBufferedWriter;
        /// <summary>
        /// Each chunk read is written twice: once as dash-separated hex by this logger and once as
        /// decoded text by stringLogger.
        /// </summary>
        private NorrotraLogger hexLogger;
        private NorrotraLogger stringLogger;
 
        //Callback
        public event IOEventHandler ioEvent;
 
        //default settings
        private bool verboseMessages = true;
        /// <summary>
        /// StartReading, the worker and StopReading all read this flag, so the log writers exist
        /// only if it was true when StartReading ran.
        /// </summary>
        private bool logData = true;
        private string logFileName = "serialPortLog";
        /// <summary>
        /// Relative to the process's working directory. Path.Combine joins it with the timestamped
        /// name.
        /// </summary>
        private string logFilePath = ".\\";


        /// <summary>
        /// Only prepares the reader. No port is opened and no thread is started until StartReading.
        /// </summary>
        public PackageReader()
        {
            init();
        }

#region getter/setter

        public bool KeepPackageList
        {
            set { keepPackageList = value; }
            get { return keepPackageList; }
        }

        public bool VerboseMessages
        {
            set { this.verboseMessages = value; }
            get { return verboseMessages; }
        }

        public bool LogData
        {
            set { this.logData = value; }
            get { return logData; }
        }
 
        public string LogFileName
        {
            set { this.logFileName = value; }
            get { return logFileName; }
        }
       
        public string LogFilePath
        {
            set { this.logFilePath = value; }
            get { return logFilePath; }
        }

        /// <summary>
        /// XmlSerializer skips the port, so serializing this class stores only the plain flags and
        /// the file settings.
        /// </summary>
        [XmlIgnore()]
        public NorrotraPort NorrotraPort
        {
            set { this.norrotraPort = value; }
            get { return norrotraPort; }
        }
#endregion getter/setter


        private void init()
        {
            packetList = new List<Interfaces.IBasePacket>();
            // Starts with an empty port name; settings have to be loaded into this port, or
            // NorrotraPort replaced, before StartReading opens it.
            norrotraPort = new NorrotraSerialPort("");
            // Creates the thread without starting it.
            setupPackageReaderThread();
        }

        #region Callbacks

        /// <summary>
        /// Calls the handlers synchronously on the caller's thread, which for received packets is
        /// the worker. A handler that throws ends WorkerThread.
        /// </summary>
        public void FireIOEvent(IoEventArgs e)
        {
            if ( ioEvent!=null ) {
                ioEvent(this,e);
            }
        }

        /// <summary>
        /// Removes every subscriber at once.
        /// </summary>
        public void ClearIOEventHandler()
        {
            ioEvent = null;
        }

        public void registerForIOEvent(IOEventHandler eventFct)
        {
            this.ioEvent += eventFct;
        }

        public void unRegisterForIOEvent(IOEventHandler eventFct)
        {
            this.ioEvent -= eventFct;
        }

        #endregion

        #region methods

        /// <summary>
        /// The log files are created before the worker starts, because the worker writes to them as
        /// soon as it reads any bytes.
        /// </summary>
        public void StartReading()
        {
            if (logData) {
                StartLogger();
            }
            openPort();
            startPackageReaderThread();
        }

        /// <summary>
        /// The worker is joined first, so it can no longer read from the closed port or write to
        /// closed log files.
        /// </summary>
        public void StopReading()
        {
            stopPackageReaderThread();
            closePort();
            if (logData) {
                StopLogger();
            }
        }

        #endregion Methods

        #region IO private methods

        private void openPort()
        {
            norrotraPort.OpenPort();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Opened port: " + norrotraPort.ToString()+".");
        }

        private void closePort()
        {
            norrotraPort.ClosePort();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Closed port: " + norrotraPort.ToString()+".");
        }


        //Initialize the serial port thread
        private void setupPackageReaderThread()
        {
            // WorkerThread becomes the thread body. The field is rebuilt together with the thread
            // it belongs to.
            packageReaderThreadEntryPoint = new ThreadStart(WorkerThread);

            packageReaderThread = new Thread(packageReaderThreadEntryPoint);

            // Name the logger thread.
            packageReaderThread.Name = "PackageReader";
        }

		// The thread method reads the data 
		private void WorkerThread()
		{
            //buffersize that stores the amount of data read from the port at a time
            int bufferSize = 100;

            // Holds bytes that are not yet parsed, across polls. After each frame it is replaced
            // by the bytes that come after that frame.
            ArrayList inputData = new ArrayList();
            SamplePackage samplePkg = null;

            // Buffer size at the start of the previous inner pass. It lets the loop tell whether
            // the buffer grew without new port bytes.
            int lastListCount = 0;

            //loop
            while ( packageReaderActive ) {
                // The worker polls every 100 ms. After the flag is cleared, StopReading's Join can
                // also wait for this sleep and for the inner loop to drain.
                Thread.Sleep(100);
                int bytesToRead = 0;
                // The loop also continues when the buffer grew during the last pass. Example: a
                // pass starts with lastListCount 0 and reads 100 bytes. A 59-byte frame is cut
                // out, leaving 41 bytes. Since 41 > 0, another pass runs with zero new bytes so
                // that a second frame in the leftover can be found.
                while ( (bytesToRead = norrotraPort.BytesToRead)>0 || inputData.Count > lastListCount ) {

                    lastListCount = inputData.Count;

                    //determine the number of bytes to read
                    if (bytesToRead > bufferSize) {
                        // Caps one read at 100 bytes. The rest stays in the port and is read on
                        // the next pass.
                        bytesToRead = bufferSize;
                    }

                    //Allocate read buffer memory
                    byte[] buf = new byte[bytesToRead];
                    norrotraPort.Read(buf, 0, bytesToRead);

                    //append new data to inputData
                    inputData.AddRange(buf);

                    //Check if a sample package is in the received data
                    if ( samplePkg==null ) {
                        samplePkg = new SamplePackage();
                    }

                    // This also returns true for a frame with a bad checksum, so such a frame is
                    // taken out of the buffer and dropped below instead of being matched again.
                    if (samplePkg.FullPackageReceived(inputData)) {
                        if (verboseMessages) {
                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Package has been received: " + samplePkg.ToString()+".");
                        }
                        if ( !samplePkg.BadCheckSum ) { //dont return corrupt packets
                            //save the packet to the list
                            if (keepPackageList) {
                                packetList.Add(samplePkg);
                            }
                            //send the read data to the simulator
                            IoEventArgs ioArgs = new IoEventArgs();
                            ioArgs.EventMessage = "data recieved";
                            // The packet object itself is handed out. A fresh SamplePackage is
                            // made afterwards, so the worker never changes the object it passed
                            // on.
                            ioArgs.EventData = samplePkg;
                            FireIOEvent(ioArgs);
                        }
                        //clear input buffer
                        inputData.Clear();
                        // getLeftOverData builds its list from the package's own rawData, not from
                        // inputData, so clearing inputData first loses nothing.
                        inputData = samplePkg.getLeftOverData();

                        // A fresh parser, so the next frame is not read with the previous frame's
                        // start and end indexes.
                        samplePkg = new SamplePackage();
                    }

                    //write log data to a file
                    if ( logData && bytesToRead > 0 ) {
                        // The bytesToRead check skips the extra passes that read nothing, so each
                        // chunk is logged once.
                        binaryBufferedWriter.Write(buf, 0, bytesToRead);
                        string bufferHexString = BitConverter.ToString(buf, 0, bytesToRead);

                        // Bytes are decoded with the platform's default encoding, so control and
                        // non-text bytes may not show up as readable characters.
                        string bufferString = System.Text.Encoding.Default.GetString(buf, 0, bytesToRead);

                        hexLogger.LogMessage(bufferHexString);
                        stringLogger.LogMessage(bufferString);
                    }
                }//port read
			}//loop
		}//WorkerThread

        private void startPackageReaderThread()
        {
            packageReaderActive = true;
            // If the thread is still running, only the flag is set again.
            if (!packageReaderThread.IsAlive) {
                //Rebuild thread if an exception killed it
                if (packageReaderThread.ThreadState == ThreadState.Stopped)
                    setupPackageReaderThread();
                packageReaderThread.Start();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Package reader thread started.");
            }
        }

        private void stopPackageReaderThread()
        {
            // The flag is cleared before the Join, otherwise the loop would never end and the Join
            // would block forever.
            packageReaderActive = false;
            if (packageReaderThread.IsAlive) {
                packageReaderThread.Join();
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Package reader thread stopped.");
            }
        }


        private void StartLogger()
        { 
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Starting serial logger.");

            string logFileString = getTimeStampString() + "_" + logFileName;
            string logPath_and_FileName = Path.Combine(logFilePath, logFileString);
            hexLogger = new NorrotraLogger(logPath_and_FileName + "_hexLog.txt");
            stringLogger = new NorrotraLogger(logPath_and_FileName + "_stringLog.txt");

            // CreateNew throws if a file with this name already exists. The millisecond timestamp
            // keeps names apart.
            binaryStream = new FileStream(logPath_and_FileName + "_binaryLog.bin", FileMode.CreateNew);
            binaryBufferedWriter = new BufferedStream(binaryStream);  

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Serial logger started.");
        }


        private void StopLogger()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Stopping serial logger.");

            // Closing the BufferedStream flushes its buffered bytes into binaryStream and closes
            // that stream too. The second Close then does nothing.
            binaryBufferedWriter.Close();
            binaryStream.Close();
            hexLogger.Close();
            stringLogger.Close();

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Serial logger stopped.");
        }

        private static string getTimeStampString()
        {
            // Uses local time.
            string ts = System.DateTime.Now.ToString(DATE_TIME_FORMAT);
            return ts;
        }

        #endregion

    }
}
