/*
 * Points the static WebFactory.UrlBase at a local API object, registers a canned JSON answer per
 * controller route, and checks how the ClientService classes build their requests and treat the
 * replies. A successful GET is parsed from JSON, and a save is POSTed with the record as JSON. A
 * 500 answer leads to a null result and one LogErrorEvent message. Dispose shuts the API object
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.ClientService.Contacts;
using ClientManagementModule.ClientService.Subscriptions;
using ClientManagementModule.Shared.Models.Contacts;
using FecpakG2DataSync.Helpers;
using Xunit;

namespace Enterprise.Tests.Part008
{
    // WebFactory is static: these tests run on their own, not beside other test classes.
    [CollectionDefinition("Part008", DisableParallelization = true)]
    public class Part008Collection { }

    [Collection("Part008")]
    public class ClientServiceTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        public ClientServiceTests()
        {
            // xUnit creates this class once per test, so every test sets the URL base for its own
            // fresh API object.
            WebFactory.UrlBase = api.UrlBase;
        }

        public void Dispose() { api.Dispose(); }

        [Fact]
        public async Task A_list_call_reads_the_controller_action_and_parses_the_JSON_answer()
        {
            api.On("api/SubscriptionTypeService/ReturnSubscriptionTypes",
                "[{\"Id\":1,\"Name\":\"Single\",\"Code\":\"END1\",\"ForClient\":true},{\"Id\":3,\"Name\":\"Commercial\",\"Code\":\"COM1\",\"ForAgent\":true}]");
            var service = new SubscriptionTypeService();
            var errors = new List<string>();
            service.LogErrorEvent += errors.Add;

            var answer = await service.ReturnSubscriptionTypes();

            // The logged errors are joined into the failure message, so a failing call shows its
            // reason.
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            var types = answer.ToList();
            Assert.Equal(new[] { "Single", "Commercial" }, types.Select(t => t.Name));
            Assert.True(types[1].ForAgent);
        }

        [Fact]
        public async Task A_save_posts_the_record_as_JSON_and_returns_the_answer()
        {
            api.On("api/ContactService/SaveChanges", "{\"Id\":12,\"FirstName\":\"Ann\"}");
            // SaveChanges returns the reply's record, so Id 12 comes back even though -1 was sent.
            var saved = await new ContactService().SaveChanges(new Contact { Id = -1, FirstName = "Ann" });

            Assert.Equal(12, saved.Id);
            Assert.Contains(api.Requests, r => r.Method == "POST" && r.PathAndQuery.StartsWith("api/ContactService/SaveChanges") && r.Body.Contains("\"FirstName\":\"Ann\""));
        }

        [Fact]
        public async Task A_failing_call_raises_LogErrorEvent_and_returns_null()
        {
            api.On("api/ContactService/ReturnContact", "{\"Message\":\"An error has occurred.\"}", 500);
            var service = new ContactService();
            var errors = new List<string>();
            service.LogErrorEvent += errors.Add;

            var contact = await service.ReturnContact(5);

            Assert.Null(contact);
            var error = Assert.Single(errors);
            // The contact id is sent as a query string after the action path, and that same URL
            // shows up both in the logged error and in the GET line the API object received.
            Assert.Contains("api/ContactService/ReturnContact/?contactId=5", error);
            Assert.Contains(api.Lines, l => l.StartsWith("GET api/ContactService/ReturnContact/?contactId=5"));
        }
    }
}
