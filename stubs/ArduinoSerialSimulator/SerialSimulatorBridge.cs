// Stand-in for the microscope's Arduino on a serial line. There is no board here: part 023's
// firmware simulator (LanviZa.Simulator.Com.MicroControllerSimulator) answers the one-letter
// protocol, and this bridge carries its lines to and from a serial device of this machine, the
// device end of a pseudo-terminal pair made with socat, e.g.
//   socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link=/tmp/arduino
// The program then finds the board on /dev/ttyUSB0 while this bridge serves /tmp/arduino.
// The bridge also plays the device around the board: the cassette a user inserts when the board
// lights its green status LED (the device asks for a cassette) and none is in the device, which
// the cassette stepper takes through the device until it falls out past ExitTravel. Where the
// cassette is and the illumination LED's value are published for the uEye camera stand-in
// (stubs/uEye), in the same or another process, in a small file both name alike.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ElbeRen.IO;
using LanviZa.Simulator.Com;

namespace ArduinoSerialSimulator
{
    public class SerialSimulatorBridge
    {
        // The light path file: "process illumination travel" (travel "-" while no cassette is in),
        // padded to one length so that each change overwrites the last in place.
        private const string LightPathVariable = "STANDIN_LIGHT_PATH";
        private const int LightPathLength = 40;
        // Cassette travel, in cassette stepper steps from where it was inserted, past which it has
        // left the device (an eject takes it about 4900 steps from there).
        private const int ExitTravel = 4400;
        private static readonly int ProcessId = Process.GetCurrentProcess().Id;

        private readonly NorrotraSerialPort port;
        private Thread outThread;
        private volatile bool running;
        private readonly object lightPathLock = new object();
        private FileStream lightPath;
        private string lightPathFile;
        private string published;
        // The cassette stepper's position when the cassette in the device was inserted.
        private int? insertedAt;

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
            // Watched from after power-on: the start-up light show's green LED asks for no cassette.
            lightPathFile = Environment.GetEnvironmentVariable(LightPathVariable) ?? Path.Combine(Path.GetTempPath(), "standin-light-path");
            lightPath = new FileStream(lightPathFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            MicroControllerSimulator.Instance.PropertyChanged += BoardChanged;
            PublishLightPath(false);
        }

        private void BoardChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Sposition" || e.PropertyName == "illLedValue" || e.PropertyName == "statusValue")
            {
                PublishLightPath(e.PropertyName == "statusValue");
            }
        }

        /// <summary>
        /// Writes where the cassette is and the illumination; a change of the green status LED to
        /// on inserts a cassette into an empty device.
        /// </summary>
        private void PublishLightPath(bool aStatusLedChanged)
        {
            MicroControllerSimulator board = MicroControllerSimulator.Instance;
            lock (lightPathLock)
            {
                if (lightPath == null)
                {
                    return;
                }
                int position = board.Sposition;
                if (insertedAt.HasValue && position - insertedAt.Value >= ExitTravel)
                {
                    insertedAt = null;
                }
                if (aStatusLedChanged && board.statusValue && !insertedAt.HasValue)
                {
                    insertedAt = position;
                }
                string state = ProcessId + " " + board.illLedValue + " " +
                               (insertedAt.HasValue ? (position - insertedAt.Value).ToString() : "-");
                if (state != published)
                {
                    byte[] line = Encoding.ASCII.GetBytes(state.PadRight(LightPathLength) + "\n");
                    lightPath.Position = 0;
                    lightPath.Write(line, 0, line.Length);
                    lightPath.Flush();
                    published = state;
                }
            }
        }

        public void Stop()
        {
            running = false;
            MicroControllerSimulator.Instance.PropertyChanged -= BoardChanged;
            lock (lightPathLock)
            {
                if (lightPath != null)
                {
                    lightPath.Dispose();
                    lightPath = null;
                    File.Delete(lightPathFile);
                }
            }
            MicroControllerSimulator.Instance.DisconnectPower();
            if (outThread != null)
            {
                outThread.Join(1000);
            }
            port.ClosePort();
        }
    }
}
