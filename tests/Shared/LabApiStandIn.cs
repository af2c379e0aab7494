// Test stand-in for the lab web API (the server behind WebFactory.UrlBase, which can't be had):
// an HttpListener on 127.0.0.1 at a free port chosen at run time. Each route answers with the
// status, body and headers the test gives it (an unknown path gets 404); every request is recorded.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Enterprise.Tests
{
	public sealed class LabApiStandIn : IDisposable
	{
		public class Request
		{
			public string Method;
			/// <summary>The path without the query, doubled slashes folded, outer ones trimmed.</summary>
			public string Path;
			/// <summary>The path and query as sent, without the leading slash.</summary>
			public string PathAndQuery;
			public byte[] Bytes;
			public NameValueCollection Headers;

			public string Body { get { return Encoding.UTF8.GetString(Bytes); } }

			/// <summary>The unescaped value of a query argument, or null.</summary>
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

		public class Answer
		{
			public int Status = 200;
			public string Body = "";
			public Dictionary<string, string> Headers = new Dictionary<string, string>();
		}

		private readonly HttpListener listener = new HttpListener();
		private readonly ConcurrentDictionary<string, Func<Request, Answer>> routes = new ConcurrentDictionary<string, Func<Request, Answer>>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Request> requests = new List<Request>();
		private readonly BlockingCollection<Request> unread = new BlockingCollection<Request>();
		public string UrlBase { get; private set; }

		static LabApiStandIn()
		{
			// The local databases that every web client reads its proxy setting from go to a
			// temporary folder.
			var dir = Path.Combine(Path.GetTempPath(), "LabApi-" + Guid.NewGuid().ToString("N"));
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
		/// Answers requests on a path (compared as Request.Path, case aside), or only those of one
		/// method when the route is "METHOD path"; a path ending in "/*" also takes one more
		/// segment (an id in the route).
		/// </summary>
		public void On(string route, Func<Request, Answer> answer)
		{
			int space = route.IndexOf(' ');
			routes[route.Substring(0, space + 1) + Fold(route.Substring(space + 1))] = answer;
		}

		/// <summary>
		/// Answers with the body the function gives; null answers 404.
		/// </summary>
		public void On(string route, Func<Request, string> body)
		{
			On(route, r => { string b = body(r); return b == null ? new Answer { Status = 404 } : new Answer { Body = b }; });
		}

		public void On(string route, string body, int status = 200)
		{
			On(route, r => new Answer { Status = status, Body = body });
		}

		/// <summary>
		/// Answers the SignalR hub connection the lab program opens after a staff sign-in
		/// (negotiate, then long polling); polls are answered with no messages.
		/// </summary>
		public void OnSignalR()
		{
			On("signalr/negotiate", r => "{\"Url\":\"/signalr\",\"ConnectionToken\":\"token\",\"ConnectionId\":\"" + Guid.NewGuid() + "\",\"KeepAliveTimeout\":null,"
				+ "\"DisconnectTimeout\":30.0,\"ConnectionTimeout\":110.0,\"TryWebSockets\":false,\"ProtocolVersion\":\"" + r.Query("clientProtocol")
				+ "\",\"TransportConnectTimeout\":5.0,\"LongPollDelay\":0.0}");
			On("signalr/connect", r => r.Query("transport") == "longPolling"
				? new Answer { Body = "{\"C\":\"s-0,1\",\"S\":1,\"M\":[]}" }
				: new Answer { Status = 404 });
			On("signalr/start", "{\"Response\":\"started\"}");
			On("signalr/poll", r => { Thread.Sleep(500); return "{\"C\":\"s-0,1\",\"M\":[]}"; });
			On("signalr/abort", "");
		}

		/// <summary>Every request so far, in order.</summary>
		public List<Request> Requests
		{
			get { lock (requests) return requests.ToList(); }
		}

		public List<Request> RequestsTo(string path)
		{
			return Requests.Where(r => string.Equals(r.Path, Fold(path), StringComparison.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>Every request so far as "METHOD path?query".</summary>
		public List<string> Lines
		{
			get { return Requests.Select(r => r.Method + " " + r.PathAndQuery).ToList(); }
		}

		/// <summary>
		/// The next request not yet taken here, or null after the timeout.
		/// </summary>
		public Request Next(int timeoutMs = 10000)
		{
			Request r;
			return unread.TryTake(out r, timeoutMs) ? r : null;
		}

		private static string Fold(string path)
		{
			return string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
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
					var body = new MemoryStream();
					ctx.Request.InputStream.CopyTo(body);
					string raw = ctx.Request.RawUrl.Substring(1);
					var req = new Request
					{
						Method = ctx.Request.HttpMethod,
						Path = Fold(raw.Split('?')[0]),
						PathAndQuery = raw,
						Bytes = body.ToArray(),
						Headers = ctx.Request.Headers
					};
					lock (requests) requests.Add(req);
					unread.Add(req);
					Func<Request, Answer> route;
					int slash = req.Path.LastIndexOf('/');
					var answer = routes.TryGetValue(req.Method + " " + req.Path, out route) || routes.TryGetValue(req.Path, out route)
						|| slash > 0 && routes.TryGetValue(req.Path.Substring(0, slash) + "/*", out route) ? route(req) : new Answer { Status = 404 };
					var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
					ctx.Response.StatusCode = answer.Status;
					ctx.Response.ContentType = "application/json";
					foreach (var h in answer.Headers) ctx.Response.Headers[h.Key] = h.Value;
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
