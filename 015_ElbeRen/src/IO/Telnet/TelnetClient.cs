/*
 * Connects a TCP socket, then keeps one asynchronous receive pending. Its callback strips telnet
 * commands from each buffer, appends the remaining text to a shared buffer and also raises
 * DataAvailable on the callback thread. SendCommand clears that buffer, writes a line and polls
 * the buffer until the host goes quiet, the timeout passes or the connection drops, so the same
 * text reaches both the event and the returned response. Connect must succeed before Send or
 * SendCommand, which use the socket field directly. Disconnect clears that field first, so
 * IsConnected turns false at once.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ElbeRen.IO.Telnet
{
    /// <summary>
    /// A plain telnet client: connects to a host, receives asynchronously (State holds the socket
    /// and buffer of each receive), raises DataAvailable with the received text and Disconnected
    /// when the host closes. Option negotiation is refused (WONT/DONT). SendCommand sends a line
    /// and returns the text received until the host has been quiet for ResponseQuietTime.
    /// </summary>
    public class TelnetClient
    {
        /// <summary>
        /// Telnet command bytes: IAC (255) starts every command, and two IACs in a row stand for
        /// one data byte 255.
        /// </summary>
        private const byte IAC = 255;
        private const byte DONT = 254;
        private const byte DO = 253;
        private const byte WONT = 252;
        private const byte WILL = 251;
        private const byte SB = 250;
        private const byte SE = 240;

        private readonly string host;
        private readonly int port;
        private Socket socket;
        /// <summary>
        /// Holds the text received since the last SendCommand began. The receive callback writes it
        /// and SendCommand reads it on another thread, so it and lastReceived are only touched
        /// under receivedLock.
        /// </summary>
        private readonly StringBuilder received = new StringBuilder();
        private readonly object receivedLock = new object();
        /// <summary>
        /// Time the last text was appended; SendCommand measures the quiet period from it.
        /// </summary>
        private DateTime lastReceived = DateTime.MinValue;

        public event DataAvailableEventHandler DataAvailable;
        public event DisconnectedEventHandler Disconnected;

        public TelnetClient(string aHost, int aPort)
        {
            host = aHost;
            port = aPort;
            // Defaults, all in milliseconds: 3 s to connect, and a response ends after 300 ms
            // without new data or after 3 s in total.
            ConnectTimeout = 3000;
            ResponseQuietTime = 300;
            ResponseTimeout = 3000;
        }

        public int ConnectTimeout { get; set; }

        /// <summary>
        /// Milliseconds without new data that end a response.
        /// </summary>
        public int ResponseQuietTime { get; set; }

        /// <summary>
        /// Milliseconds SendCommand waits at most for a response.
        /// </summary>
        public int ResponseTimeout { get; set; }

        public bool IsConnected
        {
            get { return socket != null && socket.Connected; }
        }

        /// <summary>
        /// Returns false when the host cannot be reached.
        /// </summary>
        public bool Connect()
        {
            try
            {
                // IPv4 only. The asynchronous connect plus a timed wait lets Connect give up after
                // ConnectTimeout ms.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult connecting = socket.BeginConnect(host, port, null, null);
                if (!connecting.AsyncWaitHandle.WaitOne(ConnectTimeout) )
                {
                    // On timeout, closing the socket abandons the pending connect, and the caller
                    // gets false without a warning message.
                    socket.Close();
                    socket = null;
                    return false;
                }
                // EndConnect throws a SocketException when the connect failed, and the catch below
                // turns that into a warning and false.
                socket.EndConnect(connecting);
                // The receive loop starts before Connect returns, so DataAvailable can fire before
                // the caller sees true.
                BeginReceive(new State { WorkSocket = socket });
                return true;
            }
            catch (SocketException exception)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "Telnet connect to " + host + ":" + port + " failed: " + exception.Message);
                if (socket != null)
                {
                    socket.Close();
                }
                socket = null;
                return false;
            }
        }

        public void Disconnect()
        {
            Socket closing = socket;
            // The field is cleared before closing so IsConnected is false immediately. The pending
            // receive then ends with an error or zero bytes and raises Disconnected through the
            // callback.
            socket = null;
            if (closing != null)
            {
                try
                {
                    // Shutdown throws when the socket is no longer connected; that is ignored so
                    // Close still runs.
                    closing.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                }
                closing.Close();
            }
        }

        public void Send(string aText)
        {
            // ASCII encoding turns every character above 127 into '?'. This requires a prior
            // successful Connect, since socket is null otherwise.
            byte[] data = Encoding.ASCII.GetBytes(aText);
            socket.Send(data);
        }

        /// <summary>
        /// Sends the command as one line and returns the response text.
        /// </summary>
        public string SendCommand(string aCommand)
        {
            lock (receivedLock)
            {
                // Drops anything received before the command, so the response holds only what
                // follows it.
                received.Length = 0;
            }
            DateTime sent = DateTime.Now;
            Send(aCommand + "\r\n");
            while (true)
            {
                // Polls every 20 ms, so a response is returned up to about 20 ms after the quiet
                // time is reached.
                Thread.Sleep(20);
                DateTime now = DateTime.Now;
                lock (receivedLock)
                {
                    // Quiet needs at least one character, so an empty buffer keeps waiting until
                    // ResponseTimeout. Example with the defaults: text arriving 100 ms and 250 ms
                    // after sending makes the call return at about 550 ms. With no text at all, it
                    // returns an empty string after about 3000 ms.
                    bool quiet = received.Length > 0 && (now - lastReceived).TotalMilliseconds >= ResponseQuietTime;
                    if (quiet || (now - sent).TotalMilliseconds >= ResponseTimeout || !IsConnected)
                    {
                        string response = received.ToString();
                        received.Length = 0;
                        return response;
                    }
                }
            }
        }

        private void BeginReceive(State aState)
        {
            // Every receive reuses the same State and buffer. Only one receive is pending at a
            // time, because the next one starts after the callback has turned the bytes into text.
            aState.WorkSocket.BeginReceive(aState.Buffer, 0, State.BufferSize, SocketFlags.None, ReceiveCallback, aState);
        }

        private void ReceiveCallback(IAsyncResult anAsyncResult)
        {
            State state = (State)anAsyncResult.AsyncState;
            int count;
            try
            {
                // Zero bytes means the host closed the connection. An exception, such as a reset
                // or a socket closed by Disconnect, is treated the same and raises Disconnected.
                count = state.WorkSocket.EndReceive(anAsyncResult);
            }
            catch (Exception)
            {
                count = 0;
            }
            if (count <= 0)
            {
                OnDisconnected();
                return;
            }
            // Option refusals are sent from here, on the receive callback thread, before the text
            // is handed on.
            string text = ProcessTelnetBytes(state.WorkSocket, state.Buffer, count);
            if (text.Length > 0)
            {
                lock (receivedLock)
                {
                    received.Append(text);
                    lastReceived = DateTime.Now;
                }
                // The handler runs on the receive thread, outside the lock, and the next receive
                // is not started until it returns.
                DataAvailableEventHandler handler = DataAvailable;
                if (handler != null)
                {
                    handler(this, new DataAvailableEventArgs(text));
                }
            }
            try
            {
                // BeginReceive throws once the socket has been closed, which ends the loop with
                // Disconnected.
                BeginReceive(state);
            }
            catch (Exception)
            {
                OnDisconnected();
            }
        }

        /// <summary>
        /// Returns the text in the bytes and answers option requests with a refusal.
        /// </summary>
        private static string ProcessTelnetBytes(Socket aSocket, byte[] aBuffer, int aCount)
        {
            // Each data byte becomes the char with the same code (0 to 255), with no text
            // decoding. A command is only recognised whole within one buffer: an IAC as the last
            // byte is dropped, and a DO/DONT/WILL/WONT without its option byte consumes only the
            // command byte.
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < aCount; i++)
            {
                byte b = aBuffer[i];
                if (b != IAC)
                {
                    text.Append((char)b);
                    continue;
                }
                if (i + 1 >= aCount)
                {
                    break;
                }
                byte command = aBuffer[++i];
                if (command == IAC)
                {
                    text.Append((char)IAC);
                }
                else if ((command == DO || command == DONT || command == WILL || command == WONT) && i + 1 < aCount)
                {
                    // Reading the option byte skips it so it is not taken as text. DONT and WONT
                    // need no answer and are just consumed.
                    byte option = aBuffer[++i];
                    if (command == DO || command == WILL)
                    {
                        // Refuses every request: DO x gets WONT x, and WILL x gets DONT x.
                        // Example: the bytes 255 253 1 are answered with 255 252 1.
                        aSocket.Send(new byte[] { IAC, command == DO ? WONT : DONT, option });
                    }
                }
                else if (command == SB)
                {
                    // For subnegotiation, the code skips from SB up to IAC SE. The i++ below steps
                    // onto SE and the for loop steps past it. Without an IAC SE in this buffer,
                    // the rest of the buffer is discarded.
                    while (i + 1 < aCount && !(aBuffer[i] == IAC && aBuffer[i + 1] == SE))
                    {
                        i++;
                    }
                    i++;
                }
            }
            return text.ToString();
        }

        private void OnDisconnected()
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call does not leave a null to invoke.
            DisconnectedEventHandler handler = Disconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
