// Stand-in for the microscope's Arduino on a serial line. There is no board here: part 023's
// firmware simulator (LanviZa.Simulator.Com.MicroControllerSimulator) answers the one-letter
// protocol, and this bridge carries its lines to and from a serial device of this machine, the
// device end of a pseudo-terminal pair made with socat, e.g.
//   socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link=/tmp/arduino
// The program then finds the board on /dev/ttyUSB0 while this bridge serves /tmp/arduino.
using System;
using System.IO;
using System.Threading;
using ElbeRen.IO;
using LanviZa.Simulator.Com;

namespace ArduinoSerialSimulator
{
    public class SerialSimulatorBridge
    {
        private readonly NorrotraSerialPort port;
        private Thread outThread;
        private volatile bool running;

        /// <param name="aDevicePath">The device end of the pseudo-terminal pair.</param>
        public SerialSimulatorBridge(string aDevicePath)
        {
            port = new NorrotraSerialPort(aDevicePath, 57600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
        }

        /// <summary>
        /// Opens the device end, powers the simulated board (it prints its start-up banner) and
        /// starts carrying lines both ways. The board is a singleton that other users (part 020's
        /// tests) power off, so each bridge powers it afresh, after dropping lines left in its
        /// buffers from before.
        /// </summary>
        public void Start()
        {
            port.OpenPort();
            running = true;
            while (SerialBufferSimulator.Instance.ReadLineIn() != null || SerialBufferSimulator.Instance.ReadLineOut() != null)
            {
            }
            // Lines the program sends go into the board's input.
            port.SetProcessSerialStringDataDelegate(line => SerialBufferSimulator.Instance.WriteLineIn(line));
            port.StartReading();
            // The board's replies go out on the line, until the line is gone.
            outThread = new Thread(() =>
            {
                while (running)
                {
                    string line = SerialBufferSimulator.Instance.ReadLineOut();
                    if (line == null)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    try
                    {
                        port.WriteLine(line);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        break;
                    }
                }
            }) { IsBackground = true, Name = "Arduino simulator out" };
            outThread.Start();
            MicroControllerSimulator.Instance.ConnectPower();
        }

        public void Stop()
        {
            running = false;
            MicroControllerSimulator.Instance.DisconnectPower();
            if (outThread != null)
            {
                outThread.Join(1000);
            }
            port.ClosePort();
        }
    }
}
