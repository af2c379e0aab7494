/*
 * Presents the shared SerialBufferSimulator as a serial port. Lines written to the port become
 * board input, and reads take the board's finished output lines. Opening the port empties any
 * output queued before it.
 */
using LanviZa.Interfaces.SerialPort;
using LanviZa.Resources.SerialPort;
using System;
using System.IO.Ports;
using System.Text;

namespace LanviZa.Simulator.Com
{
    public class SerialPortSimulator : ISerialPortIo, IDisposable
    {
        private string _portName;
        private bool _isOpen;

        /// <summary>
        /// Throws ArgumentNullException for a null config; only the config's name is kept.
        /// </summary>
        public SerialPortSimulator(SerialPortConfig portConfig)
        {
            if (portConfig == null)
            {
                throw new ArgumentNullException("portConfig");
            }

            this._portName = portConfig.Name;

            // A port that is just opened has nothing to read yet: board lines written while no
            // port was open (e.g. the end of a move after the last port closed) are not delivered.
            SerialBufferSimulator.Instance.DiscardOutBuffer();
            _isOpen = true;
        }

        public string PortName
        {
            get
            {
                return _portName;
            }
        }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
        }

        /// <summary>
        /// Counts the board's queued output lines, not bytes.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                return SerialBufferSimulator.Instance.OutBytesToRead;
            }
        }

        public event SerialDataReceivedEventHandler DataReceived;

        /// <summary>
        /// Only marks the port closed.
        /// </summary>
        public void Dispose()
        {
            _isOpen = false;
        }

        /// <summary>
        /// Takes every queued board line and ends each with a newline.
        /// </summary>
        public string ReadExisting()
        {
            StringBuilder sb = new StringBuilder();
            while (SerialBufferSimulator.Instance.OutBytesToRead > 0)
            {
                var line = ReadLine();
                sb.AppendLine(line);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string, not null, when nothing is queued.
        /// </summary>
        public string ReadLine()
        {
            string result = string.Empty;
            if (SerialBufferSimulator.Instance.OutBytesToRead > 0)
            {
                result = SerialBufferSimulator.Instance.ReadLineOut();
            }

            return result;
        }

        /// <summary>
        /// Only a port named "COM7" forwards text to the board; writes to any other port are
        /// dropped without a reply.
        /// </summary>
        public void WriteLine(string text)
        {
            if (!string.Equals(this.PortName, "COM7"))
            {
                return;
            }

            SerialBufferSimulator.Instance.WriteLineIn(text);
        }

        public void DiscardOutBuffer()
        {
            SerialBufferSimulator.Instance.DiscardOutBuffer();
        }
    }
}
