// Test stand-in for the lab web API (the server behind WebFactory.UrlBase, which can't be had):
// an HttpListener on 127.0.0.1 at a free port chosen at run time. Each route answers with what
// the test's function returns for the request; every request is recorded.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Enterprise.Tests.Part017
{
	public sealed class LabApiStandIn : IDisposable
	{
		public class Request
		{
			public string Method;
			public string Path;
			public string PathAndQuery;
			public string Body;

			public string Query(string name)
			{
				int q = PathAndQuery.IndexOf('?');
				if (q < 0) return null;
				foreach (var part in PathAndQuery.Substring(q + 1).Split('&'))
				{
					var kv = part.Split(new[] { '=' }, 2);
					if (string.Equals(kv[0], name, StringComparison.OrdinalIgnoreCase))
						return kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
				}
				return null;
			}
		}

		private readonly HttpListener listener = new HttpListener();
		private readonly ConcurrentDictionary<string, Func<Request, string>> routes = new ConcurrentDictionary<string, Func<Request, string>>(StringComparer.OrdinalIgnoreCase);
		public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
		public string UrlBase { get; private set; }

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
		/// Answers requests whose path (without the query, slashes trimmed) equals path; a path
		/// ending in "/*" also takes one more segment (an id in the route).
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
				try
				{
					var req = new Request
					{
						Method = ctx.Request.HttpMethod,
						Path = ctx.Request.Url.AbsolutePath.Trim('/'),
						PathAndQuery = ctx.Request.Url.PathAndQuery
					};
					using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
						req.Body = reader.ReadToEnd();
					Requests.Enqueue(req);
					Func<Request, string> route;
					int slash = req.Path.LastIndexOf('/');
					if (!routes.TryGetValue(req.Path, out route) && slash > 0)
						routes.TryGetValue(req.Path.Substring(0, slash) + "/*", out route);
					string body = route != null ? route(req) : null;
					ctx.Response.StatusCode = body != null ? 200 : 404;
					var bytes = Encoding.UTF8.GetBytes(body ?? "");
					ctx.Response.ContentType = "application/json";
					ctx.Response.ContentLength64 = bytes.Length;
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
				catch
				{
					try { ctx.Response.Abort(); } catch { }
				}
			}
		}

		public void Dispose()
		{
			try { listener.Stop(); listener.Close(); } catch { }
		}
	}
}
