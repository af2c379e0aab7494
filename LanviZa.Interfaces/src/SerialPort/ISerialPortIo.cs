using System;
using System.IO.Ports;

namespace LanviZa.Interfaces.SerialPort
{
    /// <summary>
    ///     An open serial port, read and written line by line.
    /// </summary>
    public interface ISerialPortIo : IDisposable
    {
        string PortName { get; }

        bool IsOpen { get; }

        int BytesToRead { get; }

        event SerialDataReceivedEventHandler DataReceived;

        string ReadExisting();

        string ReadLine();

        void WriteLine(string text);

        void DiscardOutBuffer();
    }
}
