using LanviZa.Interfaces.SerialPort;
using LanviZa.Resources.SerialPort;
using LanviZa.Simulator.Com;

namespace LanviZa.MicroController.SerialPort
{
    /// <summary>
    /// Hands out serial ports: the machine's ports, or with Simulate set the simulator's port
    /// (COM7), which talks to the simulated micro-controller firmware.
    /// </summary>
    public class SerialPortWrapper
    {
        private static SerialPortWrapper _Instance;
        private static readonly object instanceSyncLock = new object();

        /// <summary>
        /// The one port name the simulator answers on.
        /// </summary>
        private const string SimulatedPortName = "COM7";

        private SerialPortWrapper()
        {
        }

        public static SerialPortWrapper Instance
        {
            get
            {
                lock (instanceSyncLock)
                {
                    if (_Instance == null)
                    {
                        _Instance = new SerialPortWrapper();
                    }

                    return _Instance;
                }
            }
        }

        /// <summary>
        /// True to hand out the simulator's port instead of the machine's.
        /// </summary>
        public bool Simulate { get; set; }

        public string[] GetPortNames()
        {
            if (Simulate)
            {
                return new[] { SimulatedPortName };
            }

            return System.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// Opens the port the configuration names.
        /// </summary>
        public ISerialPortIo Setup(SerialPortConfig config)
        {
            if (Simulate)
            {
                return new SerialPortSimulator(config);
            }

            return new SerialPortIo(config);
        }
    }
}
