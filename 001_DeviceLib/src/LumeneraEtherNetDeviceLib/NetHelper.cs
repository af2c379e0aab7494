using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Utils
{
    /// <summary>
    /// Network helpers for the network camera device.
    /// </summary>
    public static class NetHelper
    {
        /// <summary>
        /// The IPv4 addresses of this machine's network interfaces that are up.
        /// </summary>
        public static IPAddress[] GetLocalIPList()
        {
            List<IPAddress> addresses = new List<IPAddress>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Down)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        addresses.Add(address.Address);
                    }
                }
            }
            return addresses.ToArray();
        }
    }
}
