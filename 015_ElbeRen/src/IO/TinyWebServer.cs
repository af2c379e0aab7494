/*
 * Serves HTTP on a background thread that accepts one TCP client at a time, reads its request line
 * and skips the headers. A GET target is handed to the overridable DoGet, and any other method is
 * answered with 501. The open client stream is kept in a field for the length of one request,
 * which is how DoGet and the protected Send helpers write the response, so they work only while a
 * request is being handled. Each response is HTTP/1.0 with Connection: close, and closing the
 * client after the handler marks the end of the body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ElbeRen.IO
{
    /// <summary>
    /// A small HTTP/1.0 server. Run starts a thread that accepts connections on Port and answers
    /// them one at a time; a GET request goes to DoGet with the requested URL. The default DoGet
    /// sends the file below WebRootPath (DefaultPage for "/"). Subclasses answer with SendOk and
    /// SendString.
    /// </summary>
    public class TinyWebServer
    {
        private TcpListener listener;
        private Thread serverThread;
        /// <summary>
        /// Volatile because Stop sets it on the caller's thread while ServerLoop reads it on the
        /// server thread.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Stream of the client being served. HandleClient sets it and it is cleared after each
        /// client, so it is null between requests.
        /// </summary>
        private NetworkStream clientStream;

        public int Port { get; set; } = 80;

        public string WebRootPath { get; set; } = "./";

        public string Templates { get; set; } = "";

        public string DefaultPage { get; set; } = "index.html";

        public void Run()
        {
            // A second Run while running does nothing. A change to Port takes effect only on the
            // next Run after Stop.
            if (running)
            {
                return;
            }
            listener = new TcpListener(IPAddress.Any, Port);
            // Start throws if the port cannot be bound, before the running flag or the thread are
            // set.
            listener.Start();
            running = true;
            serverThread = new Thread(ServerLoop);
            // A background thread, so it does not keep the process alive if Stop is never called.
            serverThread.IsBackground = true;
            serverThread.Name = "TinyWebServer " + Port;
            serverThread.Start();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "TinyWebServer listening on port " + Port);
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            listener.Stop();
            // Waits at most 2 s, so a request still being handled may keep the thread running
            // after Stop returns.
            serverThread.Join(2000);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "TinyWebServer stopped on port " + Port);
        }

        private void ServerLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    // Stop closes the listener, which ends the blocking accept.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                try
                {
                    // Clients are handled one after another on this thread, so the next accept
                    // waits until this client's response is written.
                    HandleClient(client);
                }
                catch (Exception exception)
                {
                    // Any failure, such as a read timeout, a closed connection or a file error, is
                    // logged and the loop goes on to the next client.
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "TinyWebServer request failed: " + exception.Message);
                }
                finally
                {
                    clientStream = null;
                    client.Close();
                }
            }
        }

        private void HandleClient(TcpClient client)
        {
            // Each read waits at most 5 s; a timeout throws an IOException that ServerLoop logs.
            client.ReceiveTimeout = 5000;
            clientStream = client.GetStream();
            StreamReader reader = new StreamReader(clientStream, Encoding.ASCII);
            string requestLine = reader.ReadLine();
            if (string.IsNullOrEmpty(requestLine))
            {
                return;
            }
            // Skip the headers up to the empty line.
            string header;
            // Headers are read and discarded, and a request body is never read.
            while (!string.IsNullOrEmpty(header = reader.ReadLine()))
            {
            }
            // Example: "GET /img/a.png?x=1 HTTP/1.0" gives parts[1] = "/img/a.png?x=1", the full
            // target with its query.
            string[] parts = requestLine.Split(' ');
            if (parts.Length >= 2 && parts[0] == "GET")
            {
                DoGet(parts[1]);
            }
            else
            {
                SendHeader("501 Not Implemented", "text/plain");
                SendString("Only GET is supported.\r\n");
            }
            clientStream.Flush();
        }

        /// <summary>
        /// Answers a GET for the URL (path and query). Sends the file the path names below
        /// WebRootPath, DefaultPage for "/", or 404.
        /// </summary>
        protected virtual void DoGet(string argument)
        {
            string path = argument;
            int queryStart = path.IndexOf('?');
            if (queryStart >= 0)
            {
                path = path.Substring(0, queryStart);
            }
            // The query is cut off before decoding, so an encoded '?' stays part of the path.
            // Example: "/docs/My%20Page.html?x=1" becomes "docs/My Page.html".
            path = WebUtility.UrlDecode(path).TrimStart('/');
            if (path == "")
            {
                path = DefaultPage;
            }
            // Both paths are made absolute so the prefix test compares like with like. A path that
            // resolves outside the root, such as "../x", fails the StartsWith test and gets the
            // same 404 as a missing file. So does an absolute path, which Path.Combine returns
            // unchanged.
            string root = Path.GetFullPath(WebRootPath);
            string filePath = Path.GetFullPath(Path.Combine(root, path));
            if (!filePath.StartsWith(root, StringComparison.Ordinal) || !File.Exists(filePath))
            {
                SendHeader("404 Not Found", "text/html");
                SendString("<html><body>404 Not Found: " + WebUtility.HtmlEncode(path) + "</body></html>\r\n");
                return;
            }
            // The header goes first, then the file's bytes unchanged.
            SendHeader("200 OK", ContentType(filePath));
            byte[] content = File.ReadAllBytes(filePath);
            clientStream.Write(content, 0, content.Length);
        }

        /// <summary>
        /// The parts of a URL: the path without its leading slash, then each query parameter
        /// ("name=value"), all URL-decoded; empty parts are left out.
        /// </summary>
        protected string[] UrlArgs(string argument)
        {
            // Example: "/set?a=1&b=x%20y" gives ["set", "a=1", "b=x y"], while "/?a=1" gives only
            // ["a=1"] because the empty path is left out, so index 0 is not always the path.
            // Splitting happens before decoding, so an encoded %26 stays inside its parameter.
            string[] parts = argument.Split(new[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries);
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                string part = WebUtility.UrlDecode(i == 0 ? parts[i].TrimStart('/') : parts[i]);
                if (part != "")
                {
                    result.Add(part);
                }
            }
            return result.ToArray();
        }

        protected void SendOk()
        {
            SendHeader("200 OK", "text/html");
        }

        protected void SendString(string aString)
        {
            byte[] data = Encoding.UTF8.GetBytes(aString);
            clientStream.Write(data, 0, data.Length);
        }

        private void SendHeader(string aStatus, string aContentType)
        {
            // There is no Content-Length, so the client reads the body until the connection is
            // closed after the handler.
            SendString("HTTP/1.0 " + aStatus + "\r\nContent-Type: " + aContentType + "; charset=utf-8\r\nConnection: close\r\n\r\n");
        }

        private static string ContentType(string aFilePath)
        {
            // Matches the extension case-insensitively; unknown extensions are sent as text/plain.
            switch (Path.GetExtension(aFilePath).ToLowerInvariant())
            {
                case ".htm":
                case ".html": return "text/html";
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                default: return "text/plain";
            }
        }
    }
}
