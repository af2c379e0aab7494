/*
 * Calls three data loaders against LabApiStandIn and checks the HTTP method, the query and the
 * parsed result each one hands to its callback. Wait turns the callback into a blocking call, and
 * api.Next then returns the request that produced the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorvoVio.Data;
using NorvoVio.Models;
using Xunit;

namespace Enterprise.Tests.Part029
{
    // WebFactory is static: these tests run on their own, not beside other test classes.
    [CollectionDefinition("Part029", DisableParallelization = true)]
    public class Part029Collection { }

    // The loaders share 028's DataLoaderBase: a relative address on WebFactory.UrlBase, JSON in
    // and out, the answer handed to a callback on the web client's completion.
    [Collection("WebFactory.UrlBase")]
    public class LookupMaintenanceLoaderTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        public LookupMaintenanceLoaderTests()
        {
            // Must be set before a loader builds its address, because UrlBase is static.
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
        }

        public void Dispose()
        {
            api.Dispose();
        }

        /// <summary>
        /// Passes a callback that stores the result and sets the event, then blocks for up to 20
        /// seconds. A timeout fails the test instead of returning null, and the event makes a
        /// result stored on another thread visible once Wait returns.
        /// </summary>
        private static T Wait<T>(Action<Action<T>> start) where T : class
        {
            T result = null;
            var done = new ManualResetEventSlim();
            start(r => { result = r; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer from the loader");
            return result;
        }

        [Fact]
        public void Agent_tree_is_read_from_lookup_maintenance()
        {
            api.On("api/lookupmaintenance/AgentsTree", r =>
                "[{\"AgentID\":1,\"Name\":\"Head office\",\"Children\":[{\"AgentID\":7,\"Name\":\"North\"}]}]");

            // The nested Children array is parsed into the root's children.
            var tree = Wait<IEnumerable<AgentTree>>(AgentTreeLoader.LoadAgentTree).ToList();

            Assert.Equal("GET", api.Next().Method);
            var root = Assert.Single(tree);
            Assert.Equal("Head office", root.Name);
            Assert.Equal(7, Assert.Single(root.Children).AgentID);
        }

        [Fact]
        public void Saving_markup_delegations_posts_the_list_for_staff_and_agent_and_returns_the_saved_list()
        {
            // The answer echoes the posted list with Id 0 changed to 55. A returned Id of 55
            // therefore shows the result was parsed from the answer, not taken from the list
            // passed in.
            api.On("api/lookupmaintenance/SaveStaffMarkupDelegations", r => r.Body.Replace("\"Id\":0", "\"Id\":55"));

            var delegations = new List<StaffMarkupDelegation> { new StaffMarkupDelegation { StaffId = 3, AgentId = 9, ProductId = 4, SortOrder = 10 } };
            var saved = Wait<List<StaffMarkupDelegation>>(done => StaffMarkupDelegationLoader.SaveDelegationsForStaffAgent(delegations, 3, 9, done));

            var request = api.Next();
            Assert.Equal("POST", request.Method);
            // The staff and agent ids travel in the query string, and the list travels in the
            // body.
            Assert.Contains("staffId=3&agentId=9", request.PathAndQuery);
            var one = Assert.Single(saved);
            Assert.Equal(55, one.Id);
            Assert.Equal(4, one.ProductId);
        }

        [Fact]
        public void Agent_ids_with_delegations_come_back_as_values_the_delegation_screen_parses()
        {
            api.On("api/lookupmaintenance/AgentIdsWithDelegationsForStaff", r => "[2,15]");

            var ids = Wait<IEnumerable<object>>(done => IdNumberLoader.LoadAgentIdWithDelegationsForStaffmember(3, done));

            Assert.Contains("staffId=3", api.Next().PathAndQuery);
            // The ids arrive as plain objects, so they are read back through ToString and
            // int.Parse.
            Assert.Equal(new[] { 2, 15 }, ids.Select(v => int.Parse(v.ToString())));
        }
    }
}
