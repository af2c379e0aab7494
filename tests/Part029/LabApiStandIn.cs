// Test stand-in for the lab web API (the server behind WebFactory.UrlBase, which can't be had):
// an HttpListener on 127.0.0.1 at a free port chosen at run time. Each route answers with the
// JSON the test gives it; every request is recorded (method, path and query, body).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Enterprise.Tests.Part029
{
    public sealed class LabApiStandIn : IDisposable
    {
        public class Request
        {
            public string Method;
            public string PathAndQuery;
            public string Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Func<Request, string>> routes = new ConcurrentDictionary<string, Func<Request, string>>(StringComparer.OrdinalIgnoreCase);
        public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
        public string UrlBase { get; private set; }

        static LabApiStandIn()
        {
            // The local databases that every web client reads its proxy setting from go to a
            // temporary folder.
            var dir = Path.Combine(Path.GetTempPath(), "Part029-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }

        public LabApiStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            UrlBase = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(UrlBase);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers requests whose path (without the query) equals <paramref name="path"/>.
        /// </summary>
        public void On(string path, Func<Request, string> answer)
        {
            routes[path.Trim('/')] = answer;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }

                var req = new Request { Method = ctx.Request.HttpMethod, PathAndQuery = ctx.Request.Url.PathAndQuery };
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    req.Body = reader.ReadToEnd();
                }

                Func<Request, string> answer;
                string json = null;
                int status = 404;
                if (routes.TryGetValue(ctx.Request.Url.AbsolutePath.Trim('/'), out answer))
                {
                    json = answer(req);
                    status = 200;
                }
                Requests.Add(req);

                var bytes = Encoding.UTF8.GetBytes(json ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }
    }
}
