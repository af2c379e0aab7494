/*
 * The constructor opens a serial port with fixed settings, writes one test string, waits for a
 * console line, then closes the port. Parity stays at its default value, None.
 */
using System;
using System.IO.Ports;

namespace ElbeRen.IO
{
    public class SerialTestClass
    {
        private SerialPort comPort;
        private Parity parity;

        private string portName = "COM4";
        private int baudRate = 19200;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;

        //constructor
        public SerialTestClass() {
            comPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            comPort.Open();
            comPort.Write("This is a test.");
            Console.ReadLine();
            comPort.Close();
        }
    }
}
