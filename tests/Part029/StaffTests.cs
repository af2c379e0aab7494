/*
 * Runs the staff search, agent choice and staff edit view models against LabApiStandIn, with
 * ShowMessage and Requery overridden. WaitFor and Sent come from ClientTests through the static
 * using. WaitFor polls a condition, and Sent gives the request recorded for a path. Each test
 * registers the answers it needs, drives a screen through its commands, and checks both the
 * request sent and the view model's state.
 */
using System;
using DalbeNia.Web.Models;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;
using RalreTra.ViewModels;
using Xunit;
using static Enterprise.Tests.Part029.ClientTests;

namespace Enterprise.Tests.Part029
{
    // The staff screens as the main window joins them: search within an agent, register for the
    // agent chosen first, edit. Their WPF calls (messages, the command re-query) are stood in for.
    [Collection("WebFactory.UrlBase")]
    public class StaffTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        public StaffTests()
        {
            // Set before each screen is created, because the screens call the API from their
            // constructors or soon after.
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
        }

        public void Dispose()
        {
            api.Dispose();
        }

        /// <summary>
        /// Empties both hooks so the search runs without WPF.
        /// </summary>
        private class SearchScreen : SearchStaffViewModel
        {
            protected override void ShowMessage(string text) { }
            protected override void Requery(RelayCommand command) { }
        }

        private class StaffScreen : StaffViewModel
        {
            public string Message;
            /// <summary>
            /// Keeps the last message for the asserts.
            /// </summary>
            protected override void ShowMessage(string text) { Message = text; }
        }

        [Fact]
        public void Search_within_an_agent_finds_staff_and_select_hands_on_the_picked_member()
        {
            api.On("api/staff/AgentsTreeWithStaffCount", r => "[{\"AgentID\":2,\"Name\":\"North\",\"Children\":[]}]");
            api.On("api/staff/StaffResults", r => "{\"TotalResults\":1,\"Results\":[{\"StaffID\":9,\"StaffEmail\":\"b@lab.nz\"}]}");

            var vm = new SearchScreen();
            StaffSelectedEventArgs picked = null;
            vm.StaffSelected += (s, e) => picked = e;
            WaitFor(() => vm.Agents != null);
            // The first search, 125 ms after opening, finds no agent picked and asks nothing; the
            // agent is picked after it, so one answer comes.
            System.Threading.Thread.Sleep(500);
            // Picking the agent starts the search whose query and answer are checked below.
            vm.SelectedAgent = vm.Agents[0];
            WaitFor(() => !vm.ShowMessageOverlay);
            // Runs only after the overlay clears, which the test takes as the results having
            // arrived.
            vm.SelectCommand.Execute();

            // Besides the agent id, this pins the values the screen sends for showSubAgents and
            // onlyActive.
            Assert.Contains("agentid=2&showSubAgents=False&onlyActive=True", Sent(api, "api/staff/StaffResults").PathAndQuery);
            Assert.Equal(9, picked.StaffId);
            Assert.Equal("b@lab.nz", picked.StaffEmail);
        }

        [Fact]
        public void Register_a_staff_member_for_the_agent_chosen_first()
        {
            api.On("api/lookupmaintenance/AgentsTree", r => "[{\"AgentID\":2,\"Name\":\"North\",\"Children\":[]},{\"AgentID\":5,\"Name\":\"South\",\"Children\":[]}]");
            // The answer echoes the posted body with StaffID 0 changed to 31.
            api.On("api/staff/addStaff", r => r.Body.Replace("\"StaffID\":0", "\"StaffID\":31"));

            var agents = new AgentChoice();
            int? agentId = null;
            agents.AgentSelected += (s, e) => agentId = e.AgentID;
            WaitFor(() => agents.Agents != null);
            agents.SelectedAgent = agents.Agents[1];
            // Selecting the second agent (South, id 5) raises AgentSelected, and that id is what
            // LoadNewStaff receives.
            agents.SelectCommand.Execute();

            var vm = new StaffScreen();
            vm.LoadNewStaff(agentId.Value);
            bool added = false;
            // Subscribed before saving, so the added event cannot be missed.
            vm.StaffAdded += (s, e) => added = true;
            vm.Staff.StaffName = "Bo Reid";
            vm.SaveCommand.Execute();
            WaitFor(() => added);

            Assert.Contains("\"AgentID\":5", Sent(api, "api/staff/addStaff").Body);
            Assert.Equal(31, vm.Staff.StaffID);
            // The answered copy becomes the baseline, so HasChanges is false after the save.
            Assert.False(vm.HasChanges());
            Assert.Equal("Bo Reid successfully registered", vm.Message);
        }

        [Fact]
        public void Edit_a_staff_member_sends_the_change_and_takes_the_saved_copy_as_the_baseline()
        {
            api.On("api/staff/staff", r => "{\"StaffID\":9,\"StaffName\":\"Bo Reid\",\"StaffEmail\":\"b@lab.nz\",\"AgentID\":2}");
            // Echoing the body returns the edited staff as the saved copy.
            api.On("api/Staff/updateStaff", r => r.Body);

            var vm = new StaffScreen();
            vm.EditStaff(9);
            bool updated = false;
            vm.StaffUpdated += (s, e) => updated = true;
            // Editing waits for OrigStaff, the loaded copy that HasChanges compares against.
            WaitFor(() => vm.OrigStaff != null);
            Assert.Contains("staffId=9", Sent(api, "api/staff/staff").PathAndQuery);

            vm.Staff.StaffEmail = "bo@lab.nz";
            vm.SubmitCommand.Execute();
            WaitFor(() => updated);

            Assert.Contains("\"StaffEmail\":\"bo@lab.nz\"", Sent(api, "api/Staff/updateStaff").Body);
            // The echoed copy replaces the baseline, so the email edit no longer counts as a
            // change.
            Assert.False(vm.HasChanges());
        }
    }
}
