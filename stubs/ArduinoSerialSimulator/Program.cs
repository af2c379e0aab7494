// Runs the Arduino stand-in on a serial device until Enter is pressed (see SerialSimulatorBridge).
using System;

namespace ArduinoSerialSimulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: ArduinoSerialSimulator.exe <device end of the pty pair>");
                return 1;
            }
            SerialSimulatorBridge bridge = new SerialSimulatorBridge(args[0]);
            bridge.Start();
            Console.WriteLine("Simulated Arduino answering on " + args[0] + "; press Enter to stop.");
            Console.ReadLine();
            bridge.Stop();
            Environment.Exit(0);
            return 0;
        }
    }
}
