using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Enterprise.Tests.Part013
{
    /// <summary>
    /// Stand-in for the lab web API: answers on 127.0.0.1 at a free port with the status and body
    /// the test sets for a path (an unknown path gets 404), and records each request as
    /// "METHOD path?query" with its body.
    /// </summary>
    public sealed class LabApiStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Tuple<string, byte[]>> requests = new List<Tuple<string, byte[]>>();
        public readonly Dictionary<string, Tuple<int, string>> Answers = new Dictionary<string, Tuple<int, string>>();
        public string BaseUrl { get; }

        public LabApiStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public void Answer(string path, string body, int status = 200)
        {
            lock (Answers) Answers[path] = Tuple.Create(status, body);
        }

        public List<Tuple<string, byte[]>> Requests
        {
            get { lock (requests) return requests.ToList(); }
        }

        public List<string> Lines
        {
            get { return Requests.Select(r => r.Item1).ToList(); }
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // The raw path: a doubled slash is not what the API serves.
                string raw = context.Request.RawUrl;
                int q = raw.IndexOf('?');
                string path = (q < 0 ? raw : raw.Substring(0, q)).Substring(1);
                lock (requests) requests.Add(Tuple.Create(context.Request.HttpMethod + " " + raw.Substring(1), body.ToArray()));
                Tuple<int, string> answer;
                lock (Answers)
                {
                    if (!Answers.TryGetValue(path, out answer)) answer = Tuple.Create(404, "");
                }
                context.Response.StatusCode = answer.Item1;
                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
