using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Xml.Serialization;

namespace ElbeRen.IO
{
    /// <summary>
    /// Receives each text line read by the reading thread.
    /// </summary>
    public delegate void ProcessSerialStringData(string aLine);

    /// <summary>
    /// A NorrotraPort on a serial port. The port settings are public so they can be saved and
    /// loaded with NorrotraSerializer, or read from the settings file (LoadSettinsFromFile).
    /// StartReading runs a thread that reads text lines and hands each to the delegate.
    /// </summary>
    public class NorrotraSerialPort : NorrotraPort
    {
        private SerialPort comPort;
        private TerminalStream terminal;

        private string portName = "COM1";
        private int baudRate = 9600;
        private Parity parity = Parity.None;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;
        private int serialReadTimeOut = 1000;

        private ProcessSerialStringData processSerialStringData;
        private Thread readingThread;
        private volatile bool reading;

        public NorrotraSerialPort()
            : this("")
        {
        }

        /// <summary>
        /// An empty name keeps the default port name; the settings are expected to be loaded
        /// before the port is opened.
        /// </summary>
        public NorrotraSerialPort(string aPortName)
        {
            if (!string.IsNullOrEmpty(aPortName))
            {
                portName = aPortName;
            }
        }

        public NorrotraSerialPort(string aPortName, int aBaudRate, Parity aParity, int theDataBits, StopBits theStopBits)
        {
            portName = aPortName;
            baudRate = aBaudRate;
            parity = aParity;
            dataBits = theDataBits;
            stopBits = theStopBits;
        }

        #region settings
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        public int DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        public StopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        /// <summary>
        /// Read time-out in milliseconds; applies to the open port at once.
        /// </summary>
        public int SerialReadTimeOut
        {
            get { return serialReadTimeOut; }
            set
            {
                serialReadTimeOut = value;
                if (comPort != null)
                {
                    comPort.ReadTimeout = value;
                }
            }
        }

        [XmlIgnore]
        public SerialPort ComPort
        {
            get { return comPort; }
        }

        /// <summary>
        /// True while the port, or the terminal stream standing in for it, is open.
        /// </summary>
        [XmlIgnore]
        public bool IsOpen
        {
            get { return terminal != null || (comPort != null && comPort.IsOpen); }
        }

        /// <summary>
        /// Reads the port settings of the serial port group from the settings file; an empty name
        /// uses the default settings file.
        /// </summary>
        public void LoadSettinsFromFile(string fileName)
        {
            Settings settings = fileName != "" ? Settings.GetSettings(fileName) : Settings.GetSettings();
            portName = (String)settings.GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_PORT_NAME);
            baudRate = (int)settings.GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_BAUD_RATE);
            parity = (Parity)Enum.Parse(typeof(Parity), (String)settings.GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.serial_PORT_LOGGER_PARITY));
            dataBits = (int)settings.GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_DATA_BITS);
            stopBits = (StopBits)Enum.Parse(typeof(StopBits), (String)settings.GetSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_STOP_BITS));
        }

        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }
        #endregion settings

        #region NorrotraPort
        public override void OpenPort()
        {
            if (comPort != null && comPort.IsOpen)
            {
                return;
            }
            comPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            comPort.ReadTimeout = serialReadTimeOut;
            try
            {
                comPort.Open();
            }
            catch (IOException) when (File.Exists(portName))
            {
                // Mono cannot open a port without modem control lines, such as a pseudo-terminal
                // standing in for the device; such a port is read and written as a plain stream.
                comPort = null;
                terminal = new TerminalStream(portName);
            }
        }

        public override void ClosePort()
        {
            StopReading();
            if (terminal != null)
            {
                terminal.Close();
                terminal = null;
            }
            if (comPort != null && comPort.IsOpen)
            {
                comPort.Close();
            }
        }

        public override void Read(byte[] data, int offset, int count)
        {
            int done = 0;
            while (done < count)
            {
                done += terminal != null
                    ? terminal.Read(data, offset + done, count - done, serialReadTimeOut)
                    : comPort.Read(data, offset + done, count - done);
            }
        }

        public override void Write(byte[] data)
        {
            if (terminal != null)
            {
                terminal.Write(data);
                return;
            }
            comPort.Write(data, 0, data.Length);
        }

        public override int BytesToRead
        {
            get { return terminal != null ? terminal.BytesToRead : comPort.BytesToRead; }
        }
        #endregion NorrotraPort

        #region text lines
        public string ReadLine()
        {
            return terminal != null ? terminal.ReadLine(serialReadTimeOut) : comPort.ReadLine();
        }

        public void WriteLine(string aLine)
        {
            if (terminal != null)
            {
                terminal.Write(System.Text.Encoding.ASCII.GetBytes(aLine + "\n"));
                return;
            }
            comPort.WriteLine(aLine);
        }

        public void SetProcessSerialStringDataDelegate(ProcessSerialStringData aDelegate)
        {
            processSerialStringData = aDelegate;
        }

        /// <summary>
        /// Starts the thread that reads lines from the open port until StopReading.
        /// </summary>
        public void StartReading()
        {
            if (reading)
            {
                return;
            }
            reading = true;
            readingThread = new Thread(ReadingLoop);
            readingThread.IsBackground = true;
            readingThread.Name = "NorrotraSerialPort " + portName;
            readingThread.Start();
        }

        public void StopReading()
        {
            reading = false;
            if (readingThread != null && readingThread != Thread.CurrentThread)
            {
                readingThread.Join(serialReadTimeOut + 1000);
            }
            readingThread = null;
        }

        private void ReadingLoop()
        {
            while (reading)
            {
                string line;
                try
                {
                    line = ReadLine();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception exception)
                {
                    if (reading)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error, "Reading " + portName + " failed: " + exception.Message);
                    }
                    break;
                }
                ProcessSerialStringData handler = processSerialStringData;
                if (handler != null)
                {
                    handler(line);
                }
            }
            reading = false;
        }
        #endregion text lines

        public override string ToString()
        {
            return portName + " " + baudRate + " " + parity + " " + dataBits + " " + stopBits;
        }
    }

    /// <summary>
    /// A terminal device read and written as a file: a thread collects the incoming bytes so
    /// BytesToRead can tell what is waiting.
    /// </summary>
    internal class TerminalStream
    {
        private readonly FileStream stream;
        private readonly System.Collections.Generic.List<byte> received = new System.Collections.Generic.List<byte>();
        private readonly object receivedLock = new object();
        private volatile bool open = true;
        private readonly Thread pump;

        public TerminalStream(string aPath)
        {
            // A read on the terminal returns after at most 0.1 s without data (VMIN 0, VTIME 1),
            // so Close can stop the pump before the file is released; a read still blocked on a
            // closed descriptor would take the data of the next file opened under its number.
            using (Process stty = Process.Start(new ProcessStartInfo("stty", "-F " + aPath + " min 0 time 1") { UseShellExecute = false }))
            {
                stty.WaitForExit();
            }
            stream = new FileStream(aPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            pump = new Thread(Pump);
            pump.IsBackground = true;
            pump.Name = "TerminalStream " + aPath;
            pump.Start();
        }

        public int BytesToRead
        {
            get { lock (receivedLock) { return received.Count; } }
        }

        private void Pump()
        {
            byte[] buffer = new byte[256];
            while (open)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    break;
                }
                if (count <= 0)
                {
                    continue;
                }
                lock (receivedLock)
                {
                    for (int i = 0; i < count; i++)
                    {
                        received.Add(buffer[i]);
                    }
                    Monitor.PulseAll(receivedLock);
                }
            }
        }

        /// <summary>
        /// Reads what is waiting, at most count bytes; waits up to the time-out for the first one.
        /// </summary>
        public int Read(byte[] data, int offset, int count, int timeout)
        {
            lock (receivedLock)
            {
                if (received.Count == 0 && count > 0)
                {
                    Monitor.Wait(receivedLock, timeout);
                    if (received.Count == 0)
                    {
                        throw new TimeoutException();
                    }
                }
                int taken = Math.Min(count, received.Count);
                received.CopyTo(0, data, offset, taken);
                received.RemoveRange(0, taken);
                return taken;
            }
        }

        public string ReadLine(int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            lock (receivedLock)
            {
                while (true)
                {
                    int newLine = received.IndexOf((byte)'\n');
                    if (newLine >= 0)
                    {
                        string line = System.Text.Encoding.ASCII.GetString(received.GetRange(0, newLine).ToArray()).TrimEnd('\r');
                        received.RemoveRange(0, newLine + 1);
                        return line;
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero || !open)
                    {
                        throw new TimeoutException();
                    }
                    Monitor.Wait(receivedLock, left);
                }
            }
        }

        public void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public void Close()
        {
            open = false;
            pump.Join(1000);
            stream.Dispose();
        }
    }
}
