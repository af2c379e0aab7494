using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ClientManagementModule.ClientService.Contacts;
using ClientManagementModule.ClientService.Subscriptions;
using ClientManagementModule.Shared.Models.Contacts;
using FecpakG2DataSync.Helpers;
using Xunit;

namespace Enterprise.Tests.Part008
{
    /// <summary>
    /// Stand-in for the lab web API: answers on 127.0.0.1 at a free port with the status and body
    /// the test sets for a path, and records each request.
    /// </summary>
    public sealed class LabApiStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, Tuple<int, string>> Answers = new Dictionary<string, Tuple<int, string>>();
        public readonly List<string> Requests = new List<string>();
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

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (Requests) Requests.Add(context.Request.HttpMethod + " " + path + context.Request.Url.Query + " " + body);
                Tuple<int, string> answer;
                if (!Answers.TryGetValue(path, out answer)) answer = Tuple.Create(404, "");
                context.Response.StatusCode = answer.Item1;
                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }

    // WebFactory is static: these tests run on their own, not beside other test classes.
    [CollectionDefinition("Part008", DisableParallelization = true)]
    public class Part008Collection { }

    [Collection("Part008")]
    public class ClientServiceTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        static ClientServiceTests()
        {
            // The local databases that every web client reads its proxy setting from go to a
            // temporary folder.
            var dir = Path.Combine(Path.GetTempPath(), "Part008-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }

        public ClientServiceTests()
        {
            WebFactory.UrlBase = api.BaseUrl;
        }

        public void Dispose() { api.Dispose(); }

        [Fact]
        public async Task A_list_call_reads_the_controller_action_and_parses_the_JSON_answer()
        {
            api.Answers["api/SubscriptionTypeService/ReturnSubscriptionTypes"] =
                Tuple.Create(200, "[{\"Id\":1,\"Name\":\"Single\",\"Code\":\"END1\",\"ForClient\":true},{\"Id\":3,\"Name\":\"Commercial\",\"Code\":\"COM1\",\"ForAgent\":true}]");
            var service = new SubscriptionTypeService();
            var errors = new List<string>();
            service.LogErrorEvent += errors.Add;

            var answer = await service.ReturnSubscriptionTypes();

            Assert.True(errors.Count == 0, string.Join("\n", errors));
            var types = answer.ToList();
            Assert.Equal(new[] { "Single", "Commercial" }, types.Select(t => t.Name));
            Assert.True(types[1].ForAgent);
        }

        [Fact]
        public async Task A_save_posts_the_record_as_JSON_and_returns_the_answer()
        {
            api.Answers["api/ContactService/SaveChanges"] = Tuple.Create(200, "{\"Id\":12,\"FirstName\":\"Ann\"}");
            var saved = await new ContactService().SaveChanges(new Contact { Id = -1, FirstName = "Ann" });

            Assert.Equal(12, saved.Id);
            Assert.Contains(api.Requests, r => r.StartsWith("POST api/ContactService/SaveChanges") && r.Contains("\"FirstName\":\"Ann\""));
        }

        [Fact]
        public async Task A_failing_call_raises_LogErrorEvent_and_returns_null()
        {
            api.Answers["api/ContactService/ReturnContact"] = Tuple.Create(500, "{\"Message\":\"An error has occurred.\"}");
            var service = new ContactService();
            var errors = new List<string>();
            service.LogErrorEvent += errors.Add;

            var contact = await service.ReturnContact(5);

            Assert.Null(contact);
            var error = Assert.Single(errors);
            Assert.Contains("api/ContactService/ReturnContact/?contactId=5", error);
            Assert.Contains(api.Requests, r => r.StartsWith("GET api/ContactService/ReturnContact/?contactId=5"));
        }
    }
}
