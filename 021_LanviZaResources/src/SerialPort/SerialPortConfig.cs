/*
 * Holds the nine values that SerialPortIo passes to System.IO.Ports.SerialPort when it opens a
 * port. The constructor sets all of them once, and they are read-only afterwards.
 */
using System.IO.Ports;

namespace LanviZa.Resources.SerialPort
{
    /// <summary>
    ///     Settings used to open one serial port.
    /// </summary>
    public class SerialPortConfig
    {
        public string Name { get; private set; }

        public int BaudRate { get; private set; }

        public int DataBits { get; private set; }

        public StopBits StopBits { get; private set; }

        public Parity Parity { get; private set; }

        public bool DtrEnable { get; private set; }

        public bool RtsEnable { get; private set; }

        /// <summary>
        /// Milliseconds, as SerialPort reads them; SerialPort.InfiniteTimeout (-1) makes reads wait
        /// without limit.
        /// </summary>
        public int ReadTimeout { get; private set; }

        public int WriteTimeout { get; private set; }

        /// <summary>
        /// No value is checked here; a bad one, such as a null name or a zero baud rate, is only
        /// rejected by SerialPort when SerialPortIo builds the port.
        /// </summary>
        public SerialPortConfig(string name, int baudRate, int dataBits, StopBits stopBits, Parity parity,
            bool dtrEnable, bool rtsEnable, int readTimeout, int writeTimeout)
        {
            Name = name;
            BaudRate = baudRate;
            DataBits = dataBits;
            StopBits = stopBits;
            Parity = parity;
            DtrEnable = dtrEnable;
            RtsEnable = rtsEnable;
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
        }
    }
}
