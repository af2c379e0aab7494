// Stand-in for the feeding-stall device that sends sample packages over a serial line (a device
// this machine lacks). It writes sample packages, built by ElbeRen's own SamplePackage, to a
// serial port (through ElbeRen's NorrotraSerialPort), e.g. the far end of a pseudo-terminal pair made with socat.
// Each package is for a cow drawn at random (the same ones every run), so its checksum can be any
// byte SamplePackage computes, 0x80 and above included:
//   socat pty,raw,echo=0,link=/tmp/elberen-serial pty,raw,echo=0,link=/tmp/elberen-device
//   mono SerialPackageDevice.exe /tmp/elberen-device 5 500
using System;
using System.Collections;
using System.IO.Ports;
using System.Threading;
using ElbeRen.IO;

namespace SerialPackageDevice
{
    public static class Program
    {
        /// <summary>
        /// Arguments: port name, number of packages (default 5), pause between them in ms
        /// (default 500).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SerialPackageDevice <port> [count] [intervalMs]");
                return 1;
            }
            int count = args.Length > 1 ? int.Parse(args[1]) : 5;
            int interval = args.Length > 2 ? int.Parse(args[2]) : 500;
            Random cows = new Random(1);
            NorrotraSerialPort port = new NorrotraSerialPort(args[0], 19200, Parity.None, 8, StopBits.One);
            port.OpenPort();
            for (int i = 1; i <= count; i++)
            {
                SamplePackage package = new SamplePackage
                {
                    BailNumber = 10 + i,
                    Bail = i,
                    FeedBail = 99,
                    CowID = cows.Next(1000000).ToString(),
                    CowTag = cows.Next().ToString(),
                    FeedType = "1"
                };
                byte[] data = (byte[])package.Packet2Data().ToArray(typeof(byte));
                port.Write(data);
                Console.WriteLine("sent package " + i + ": " + package + ", checksum 0x" + data[56].ToString("X2"));
                Thread.Sleep(interval);
            }
            port.ClosePort();
            return 0;
        }
    }
}
