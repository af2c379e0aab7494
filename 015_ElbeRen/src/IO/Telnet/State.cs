using System;
using System.Net.Sockets;


namespace ElbeRen.IO.Telnet
{
    /// <summary>
    /// Holds the state of one async socket receive: the socket and a 256-byte buffer that each
    /// callback fills again.
    /// </summary>
    public class State
    {
        // Client socket.
        public Socket WorkSocket = null;
        // Size of receive buffer.
        public const int BufferSize = 256;
        // Receive buffer.
        public byte[] Buffer = new byte[BufferSize];
    }
}
