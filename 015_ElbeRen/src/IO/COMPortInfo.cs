using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;

namespace ElbeRen.IO
{
    /// <summary>
    /// A serial port of this machine with the description the system gives it, e.g.
    /// "USB Serial Port (COM4)".
    /// </summary>
    public class COMPortInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Lists the serial ports with their plug-and-play descriptions. Where the system has no
        /// device descriptions to ask (no WMI, as under Mono), the ports are listed by name with an
        /// empty description.
        /// </summary>
        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            List<COMPortInfo> ports = new List<COMPortInfo>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        string caption = device["Caption"] as string;
                        int start = caption == null ? -1 : caption.LastIndexOf("(COM", StringComparison.Ordinal);
                        if (start >= 0 && caption.EndsWith(")"))
                        {
                            ports.Add(new COMPortInfo { Name = caption.Substring(start + 1, caption.Length - start - 2), Description = caption });
                        }
                    }
                }
            }
            catch (Exception)
            {
                ports.Clear();
                foreach (string name in SerialPort.GetPortNames())
                {
                    ports.Add(new COMPortInfo { Name = name, Description = string.Empty });
                }
            }
            return ports;
        }
    }
}
