// Small working replacement for the easy_socket library's UDP server (easy_socket.udp), on
// System.Net.Sockets: it binds a local address and port, receives datagrams on its own thread
// and hands each one to event_Socket_Server_Data_Arrival. Only the members the project calls.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace easy_socket.udp
{
    public class EventArgs_ReceiveDataSocketUDP : EventArgs
    {
        public EventArgs_ReceiveDataSocketUDP(byte[] aBuffer)
        {
            buffer = aBuffer;
        }

        /// <summary>The datagram's bytes.</summary>
        public byte[] buffer;
    }

    public class EventArgs_Exception : EventArgs
    {
        public EventArgs_Exception(Exception aException)
        {
            exception = aException;
        }

        public Exception exception;
    }

    /// <summary>Argument of the send-completed event (this replacement has no send).</summary>
    public class EventArgs_EndPoint : EventArgs
    {
    }

    public delegate void Socket_Server_EventHandler(Socket_Server sender, EventArgs e);
    public delegate void Socket_Server_Data_Arrival_EventHandler(Socket_Server sender, EventArgs_ReceiveDataSocketUDP e);
    public delegate void Socket_Server_Error_EventHandler(Socket_Server sender, EventArgs_Exception e);
    public delegate void Socket_Server_EndPoint_EventHandler(Socket_Server sender, EventArgs_EndPoint e);

    public class Socket_Server
    {
        private readonly string localIp;
        private readonly int receiveBufferSize;
        private Socket socket;
        private Thread receiveThread;
        private volatile bool running;

        /// <summary>Server for the given local address (empty or null: any address) and port.</summary>
        public Socket_Server(string aLocalIp, int aLocalPort, int aReceiveBufferSize)
        {
            localIp = aLocalIp;
            local_port = aLocalPort;
            receiveBufferSize = aReceiveBufferSize;
        }

        /// <summary>Port the server binds on its next start.</summary>
        public int local_port;

        public event Socket_Server_Data_Arrival_EventHandler event_Socket_Server_Data_Arrival;
        public event Socket_Server_Error_EventHandler event_Socket_Server_Error;
        public event Socket_Server_EventHandler event_Socket_Server_Remote_Host_Unreachable;
#pragma warning disable CS0067 // nothing in the project sends through the server
        public event Socket_Server_EndPoint_EventHandler event_Socket_Server_Send_Completed;
#pragma warning restore CS0067
        public event Socket_Server_EventHandler event_Socket_Server_Started;
        public event Socket_Server_EventHandler event_Socket_Server_Stopped;

        /// <summary>Binds the socket and starts receiving; a bind failure raises the error event.</summary>
        public void start()
        {
            if (running)
            {
                return;
            }
            try
            {
                IPAddress address = string.IsNullOrEmpty(localIp) ? IPAddress.Any : IPAddress.Parse(localIp);
                socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.ReceiveBufferSize = Math.Max(receiveBufferSize, 8192);
                socket.Bind(new IPEndPoint(address, local_port));
            }
            catch (Exception ex)
            {
                CloseSocket();
                event_Socket_Server_Error?.Invoke(this, new EventArgs_Exception(ex));
                return;
            }
            running = true;
            receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "easy_socket udp server " + local_port };
            receiveThread.Start();
            event_Socket_Server_Started?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Stops receiving and closes the socket; does nothing when not started.</summary>
        public void stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            CloseSocket();
            Thread thread = receiveThread;
            receiveThread = null;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }
            event_Socket_Server_Stopped?.Invoke(this, EventArgs.Empty);
        }

        private void CloseSocket()
        {
            Socket s = socket;
            socket = null;
            if (s != null)
            {
                s.Close();
            }
        }

        private void ReceiveLoop()
        {
            Socket s = socket;
            byte[] receiveBuffer = new byte[Math.Max(receiveBufferSize, 65536)];
            while (running)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int count;
                try
                {
                    count = s.ReceiveFrom(receiveBuffer, ref remote);
                }
                catch (SocketException ex)
                {
                    if (!running)
                    {
                        break;
                    }
                    // An ICMP port unreachable answer to an earlier datagram shows up as a reset.
                    if (ex.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        event_Socket_Server_Remote_Host_Unreachable?.Invoke(this, EventArgs.Empty);
                        continue;
                    }
                    event_Socket_Server_Error?.Invoke(this, new EventArgs_Exception(ex));
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                byte[] data = new byte[count];
                Buffer.BlockCopy(receiveBuffer, 0, data, 0, count);
                event_Socket_Server_Data_Arrival?.Invoke(this, new EventArgs_ReceiveDataSocketUDP(data));
            }
        }
    }
}
