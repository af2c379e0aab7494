// Test stand-in for the lab web API (the server behind WebFactory.UrlBase, which can't be had):
// an HttpListener on 127.0.0.1 at a free port chosen at run time. Each route answers with the
// status, body and headers the test gives it; every request is recorded.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Enterprise.Tests.Part033
{
	public sealed class LabApiStandIn : IDisposable
	{
		public class Request
		{
			public string Method;
			public string Path;
			public string Query;
			public string Body;
			public string Tgid;
		}

		public class Answer
		{
			public int Status = 200;
			public string Body = "";
			public Dictionary<string, string> Headers = new Dictionary<string, string>();
		}

		private readonly HttpListener listener = new HttpListener();
		private readonly ConcurrentDictionary<string, Func<Request, Answer>> routes = new ConcurrentDictionary<string, Func<Request, Answer>>(StringComparer.OrdinalIgnoreCase);
		public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
		public string UrlBase { get; }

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
		/// Answers requests whose path (without the query, slashes trimmed) equals path.
		/// </summary>
		public void On(string path, Func<Request, Answer> answer)
		{
			routes[path.Trim('/')] = answer;
		}

		public void On(string path, int status, string body, string tgid = null)
		{
			On(path, r =>
			{
				var a = new Answer { Status = status, Body = body };
				if (tgid != null) a.Headers["TGID"] = tgid;
				return a;
			});
		}

		/// <summary>
		/// Answers the SignalR hub connection the lab program opens after a staff sign-in
		/// (negotiate, then long polling); polls are answered with no messages.
		/// </summary>
		public void OnSignalR()
		{
			On("signalr/negotiate", r => new Answer
			{
				Body = "{\"Url\":\"/signalr\",\"ConnectionToken\":\"token\",\"ConnectionId\":\"" + Guid.NewGuid() + "\",\"KeepAliveTimeout\":null,"
					+ "\"DisconnectTimeout\":30.0,\"ConnectionTimeout\":110.0,\"TryWebSockets\":false,\"ProtocolVersion\":\"" + QueryValue(r, "clientProtocol")
					+ "\",\"TransportConnectTimeout\":5.0,\"LongPollDelay\":0.0}"
			});
			On("signalr/connect", r => QueryValue(r, "transport") == "longPolling"
				? new Answer { Body = "{\"C\":\"s-0,1\",\"S\":1,\"M\":[]}" }
				: new Answer { Status = 404 });
			On("signalr/start", 200, "{\"Response\":\"started\"}");
			On("signalr/poll", r => { Thread.Sleep(500); return new Answer { Body = "{\"C\":\"s-0,1\",\"M\":[]}" }; });
			On("signalr/abort", 200, "");
		}

		private static string QueryValue(Request r, string name)
		{
			foreach (var part in r.Query.TrimStart('?').Split('&'))
			{
				var kv = part.Split(new[] { '=' }, 2);
				if (kv[0] == name) return kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
			}
			return null;
		}

		/// <summary>
		/// The next request recorded, or null after the timeout.
		/// </summary>
		public Request Next(int timeoutMs = 10000)
		{
			Request r;
			return Requests.TryTake(out r, timeoutMs) ? r : null;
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
						Query = ctx.Request.Url.Query,
						Tgid = ctx.Request.Headers["TGID"]
					};
					using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
					{
						req.Body = reader.ReadToEnd();
					}
					Func<Request, Answer> route;
					Answer answer = routes.TryGetValue(req.Path, out route) ? route(req) : new Answer { Status = 404 };
					var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
					ctx.Response.StatusCode = answer.Status;
					ctx.Response.ContentType = "application/json";
					foreach (var h in answer.Headers) ctx.Response.Headers[h.Key] = h.Value;
					ctx.Response.ContentLength64 = bytes.Length;
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
					Requests.Add(req);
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
