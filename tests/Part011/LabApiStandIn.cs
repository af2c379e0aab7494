using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Enterprise.Tests.Part011
{
    /// <summary>
    /// Stand-in of the lab web API: an HTTP server on 127.0.0.1 on a free port, answering the
    /// routes a test gives it and keeping every request it got.
    /// </summary>
    public sealed class LabApiStandIn : IDisposable
    {
        public sealed class Request
        {
            public string Method;
            public string Path;
            public string Query;
            public string Body;
            public WebHeaderCollection Headers;
        }

        public sealed class Reply
        {
            public int Status = 200;
            public string Body = "";
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Request, Reply>> _routes = new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase);
        private readonly Thread _thread;
        public readonly List<Request> Requests = new List<Request>();

        public string UrlBase { get; }

        public LabApiStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            UrlBase = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(UrlBase);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>Answers METHOD path (path without query, double slashes folded) with JSON.</summary>
        public void On(string method, string path, Func<Request, Reply> handler)
        {
            lock (_routes) _routes[method + " " + Normalise(path)] = handler;
        }

        public void OnJson(string method, string path, string json)
        {
            On(method, path, r => new Reply { Body = json });
        }

        public List<Request> RequestsTo(string path)
        {
            lock (Requests) return Requests.Where(r => string.Equals(r.Path, Normalise(path), StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static string Normalise(string path)
        {
            while (path.Contains("//")) path = path.Replace("//", "/");
            if (!path.StartsWith("/")) path = "/" + path;
            return path.TrimEnd('/').ToLowerInvariant();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }
                try { Handle(context); }
                catch { try { context.Response.Abort(); } catch { } }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var raw = context.Request.RawUrl;
            var q = raw.IndexOf('?');
            var request = new Request
            {
                Method = context.Request.HttpMethod,
                Path = Normalise(q >= 0 ? raw.Substring(0, q) : raw),
                Query = q >= 0 ? raw.Substring(q + 1) : "",
                Headers = new WebHeaderCollection(),
            };
            foreach (string key in context.Request.Headers) request.Headers[key] = context.Request.Headers[key];
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) request.Body = reader.ReadToEnd();
            lock (Requests) Requests.Add(request);

            Func<Request, Reply> handler;
            lock (_routes) _routes.TryGetValue(request.Method + " " + request.Path, out handler);
            var reply = handler != null ? handler(request) : new Reply { Status = 404, Body = "no route " + request.Method + " " + request.Path };

            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json";
            foreach (var h in reply.Headers) context.Response.Headers[h.Key] = h.Value;
            var bytes = Encoding.UTF8.GetBytes(reply.Body ?? "");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }
}
