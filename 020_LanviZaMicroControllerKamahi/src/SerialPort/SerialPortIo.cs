/*
 * Wraps one System.IO.Ports.SerialPort behind ISerialPortIo. The constructor builds the port from
 * a SerialPortConfig and opens it at once. Every member passes straight through to that port, and
 * Dispose releases it.
 */
using System.IO.Ports;
using LanviZa.Interfaces.SerialPort;
using LanviZa.Resources.SerialPort;

namespace LanviZa.MicroController.SerialPort
{
    /// <summary>
    /// A machine serial port, opened with the given settings on construction.
    /// </summary>
    public class SerialPortIo : ISerialPortIo
    {
        private readonly System.IO.Ports.SerialPort port;

        public SerialPortIo(SerialPortConfig config)
        {
            port = new System.IO.Ports.SerialPort(config.Name, config.BaudRate, config.Parity, config.DataBits, config.StopBits)
            {
                DtrEnable = config.DtrEnable,
                RtsEnable = config.RtsEnable,
                ReadTimeout = config.ReadTimeout,
                WriteTimeout = config.WriteTimeout,
            };
            // The port is opened here, so a missing or busy port throws from the constructor and
            // no instance is returned; callers only ever get an open port.
            port.Open();
        }

        public string PortName => port.PortName;

        public bool IsOpen => port.IsOpen;

        public int BytesToRead => port.BytesToRead;

        public event SerialDataReceivedEventHandler DataReceived
        {
            // Handlers attach to the inner port itself, which raises DataReceived on a thread of
            // its own rather than the caller's.
            add { port.DataReceived += value; }
            remove { port.DataReceived -= value; }
        }

        public string ReadExisting() => port.ReadExisting();

        /// <summary>
        /// Blocks until the port's NewLine text arrives; a wait longer than the configured
        /// ReadTimeout throws TimeoutException.
        /// </summary>
        public string ReadLine() => port.ReadLine();

        public void WriteLine(string text) => port.WriteLine(text);

        public void DiscardOutBuffer() => port.DiscardOutBuffer();

        public void Dispose()
        {
            port.Dispose();
        }
    }
}
