using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalbeNia.Web.Models;
using NorvoVio.ViewModels;
using RalreTra.Helpers;
using RalreTra.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part029
{
    // The client screens as the main window and the start join them: search (and its New Client
    // button, which the start hands the agent choice and registration), register for a chosen
    // agent, edit, set inactive, and the inactive-client screen. Their WPF calls (messages, the
    // command re-query, the edit window) are stood in for.
    [Collection("WebFactory.UrlBase")]
    public class ClientTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        public ClientTests()
        {
            // UrlBase is static; the "WebFactory.UrlBase" collection keeps the tests that set it
            // from running in parallel.
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
        }

        public void Dispose()
        {
            FecpakG2DataSync.Helpers.WebFactory.Staff = null;
            SearchClientViewModel.NewClientWindowFunction = null;
            api.Dispose();
        }

        /// <summary>
        /// Polls every 20 ms and fails after 20 s.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "the screen did not get its answer");
                Thread.Sleep(20);
            }
        }

        internal static LabApiStandIn.Request Sent(LabApiStandIn api, string path)
        {
            // Searches a copy of the request list for the last request whose path contains the
            // fragment, ignoring case; Last throws if no request matched.
            return api.Requests.ToArray().Last(r => r.PathAndQuery.IndexOf(path, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Records messages and does nothing on re-query, so no WPF call is made.
        /// </summary>
        private class SearchScreen : SearchClientViewModel
        {
            public readonly List<string> Messages = new List<string>();
            public SearchScreen() : base(false) { }
            protected override void ShowMessage(string text) { Messages.Add(text); }
            protected override void Requery(RelayCommand command) { }
        }

        private class ClientScreen : ClientViewModel
        {
            public string Message;
            public int? EditorOpenedFor;
            protected override void ShowMessage(string text, string caption) { Message = text; }
            protected override void Requery(RelayCommand command) { }
            /// <summary>
            /// Records which client the editor would open for instead of opening a window.
            /// </summary>
            protected override void OpenEditClient() { EditorOpenedFor = Client.ClientID; }
        }

        internal class AgentChoice : SelectAgentViewModel
        {
            protected override void ShowMessage(string text) { }
        }

        private class InactiveScreen : ClientInactiveViewModel
        {
            public readonly List<string> Messages = new List<string>();
            /// <summary>
            /// Replaceable so a test decides what the edit window does.
            /// </summary>
            public Action Editor = () => { };
            public InactiveScreen(int clientId) : base(clientId) { }
            protected override void ShowMessage(string text) { Messages.Add(text); }
            protected override void OpenEditClient() { Editor(); }
        }

        /// <summary>
        /// Answers no companies, no staff for the agent and a single country with ID 1, which the
        /// registration test later finds in the saved body.
        /// </summary>
        private void AnswerLookups(int agentId)
        {
            api.On("api/lookupmaintenance/returnActiveCompanies", r => "[]");
            api.On("api/staff/ClientManagerSearchByAgent/" + agentId, r => "{\"TotalResults\":0,\"Results\":[]}");
            api.On("api/clientregistration/returncountries", r => "[{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\",\"SortOrder\":1}]");
        }

        [Fact]
        public void Search_finds_clients_and_select_hands_on_the_picked_client()
        {
            api.On("api/staffsubmission/AgentsTreeWithClientCount", r => "[]");
            // A client is returned only for the query "Smith+%26+Sons", so a match proves the
            // search string was URL-encoded.
            api.On("api/client/returnSearchClients", r => r.PathAndQuery.Contains("searchString=Smith+%26+Sons")
                ? "{\"TotalResults\":1,\"Results\":[{\"ClientID\":42,\"ClientEmail\":\"a@farm.nz\",\"IsActive\":false}]}"
                : "{\"TotalResults\":0,\"Results\":[]}");

            var vm = new SearchScreen();
            ClientSelectedEventArgs picked = null;
            vm.ClientSelected += (s, e) => picked = e;
            vm.SearchString = "Smith & Sons";
            // Waits for the search to finish and the agent tree to load before selecting.
            WaitFor(() => !vm.ShowMessageOverlay && vm.Agents != null);
            vm.SelectCommand.Execute();

            // The search asks for the first page: skip 0, 12 results.
            Assert.Contains("skip=0&count=12", Sent(api, "Smith").PathAndQuery);
            Assert.Equal(42, picked.ClientId);
            Assert.False(picked.IsActive);
            Assert.Equal("a@farm.nz", picked.ClientEmail);
        }

        [Fact]
        public void New_client_from_the_search_needs_client_maintenance_and_selects_the_registered_client()
        {
            api.On("api/staffsubmission/AgentsTreeWithClientCount", r => "[]");
            api.On("api/client/returnSearchClients", r => "{\"TotalResults\":0,\"Results\":[]}");
            int opened = 0;
            // Stands in for the registration window, reporting client 77 as registered.
            SearchClientViewModel.NewClientWindowFunction = staff => { opened++; return 77; };
            var vm = new SearchScreen();
            ClientSelectedEventArgs picked = null;
            vm.ClientSelected += (s, e) => picked = e;

            // An empty search ends with the message "No Matches Found".
            WaitFor(() => vm.Message == "No Matches Found" && vm.Agents != null);

            FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { ClientMaintenancePerm = false };
            vm.NewClientCommand.Execute();
            // Without the permission the window is never opened and one message explains why.
            Assert.Equal(0, opened);
            Assert.Equal("You do not have permission to register new clients", Assert.Single(vm.Messages));

            FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { ClientMaintenancePerm = true };
            vm.NewClientCommand.Execute();
            Assert.Equal(1, opened);
            Assert.Equal(77, picked.ClientId);
            // The newly registered client is handed on as active.
            Assert.True(picked.IsActive);
        }

        [Fact]
        public void Register_a_client_for_the_agent_chosen_first()
        {
            // Two agents; index 1 below is South, agent 4.
            api.On("api/lookupmaintenance/AgentsTree", r =>
                "[{\"AgentID\":3,\"Name\":\"North\",\"Children\":[]},{\"AgentID\":4,\"Name\":\"South\",\"Children\":[]}]");
            AnswerLookups(4);
            // Echoes the sent client back with ClientID 501, standing in for the server assigning
            // an ID.
            api.On("api/client/addNewClient", r => r.Body.Replace("\"ClientID\":0", "\"ClientID\":501"));

            var agents = new AgentChoice();
            int? agentId = null;
            agents.AgentSelected += (s, e) => agentId = e.AgentID;
            WaitFor(() => agents.Agents != null);
            agents.SelectedAgent = agents.Agents[1];
            agents.SelectCommand.Execute();
            Assert.Equal(4, agentId);

            var vm = new ClientScreen();
            vm.LoadNewClient(agentId.Value);
            int? registered = null;
            vm.ClientRegistered += (s, e) => registered = vm.Client.ClientID;
            WaitFor(() => vm.Countries != null && vm.StaffSearch != null && vm.Companies != null);
            vm.Client.Firstname = "Ann";
            vm.Client.Lastname = "Hill";
            // Only one country is answered, so Last picks CountryID 1.
            vm.SelectedCountry = vm.Countries.Last();
            vm.SaveCommand.Execute();
            WaitFor(() => registered != null);

            var body = Sent(api, "api/client/addNewClient").Body;
            Assert.Contains("\"AgentID\":4", body);
            Assert.Contains("\"CountryID\":1", body);
            Assert.Equal(501, registered);
            // After registering, the editor opens for the new ID.
            Assert.Equal(501, vm.EditorOpenedFor);
            Assert.Contains("successfully registered", vm.Message);
            // A successful save leaves no unsaved changes.
            Assert.False(vm.HasChanges());
        }

        [Fact]
        public void Edit_sets_a_client_inactive_and_server_errors_keep_the_edit_until_a_clean_save()
        {
            AnswerLookups(4);
            api.On("api/client/client/501", r => "{\"ClientID\":501,\"Firstname\":\"Ann\",\"Active\":true,\"AgentID\":4,\"CountryID\":1}");
            api.On("api/client/clientcompanies", r => "[]");
            api.On("api/client/clientcompanyReps", r => "[]");
            api.On("api/client/ClientProperties", r => "[]");
            // The server checks the phone number.
            api.On("api/client/updateExistingClient", r => r.Body.Contains("\"ClientPhone\":null")
                ? r.Body.Replace("\"ValidationErrors\":{}", "\"ValidationErrors\":{\"clientphone\":\"Required\"}")
                : r.Body.Replace("\"ValidationErrors\":{\"clientphone\":\"Required\"}", "\"ValidationErrors\":{}"));

            var vm = new ClientScreen();
            vm.EditClient(501);
            int updated = 0;
            vm.ClientUpdated += (s, e) => updated++;
            WaitFor(() => vm.Client != null && vm.SelectedCountry != null && vm.StaffSearch != null && vm.Companies != null
                && vm.ClientCompanyList != null && vm.ClientCompanyRepList != null && vm.ClientPropertyList != null);
            // A freshly loaded client has no changes.
            Assert.False(vm.HasChanges());
            Assert.Contains("clientId=501", Sent(api, "api/client/clientcompanies").PathAndQuery);

            vm.Client.Active = false;
            vm.SelectedTabIndex = 1;
            // First submit has no phone, so the server returns a validation error: the screen goes
            // back to tab 0, raises no update and keeps the edit.
            vm.SubmitCommand.Execute();
            WaitFor(() => !vm.IsSaving && vm.SelectedTabIndex == 0);
            Assert.Equal(0, updated);
            Assert.True(vm.HasChanges());

            // With a phone number the server clears the error and the update is raised once.
            vm.Client.ClientPhone = "07 555";
            vm.SubmitCommand.Execute();
            WaitFor(() => updated == 1);
            var body = Sent(api, "api/client/updateExistingClient").Body;
            Assert.Contains("\"Active\":false", body);
            Assert.Contains("\"ClientPhone\":\"07 555\"", body);
            Assert.False(vm.HasChanges());
            Assert.Contains("successfully updated", vm.Message);
        }

        [Fact]
        public void Next_on_an_opened_client_checks_it_before_its_companies_have_arrived()
        {
            AnswerLookups(4);
            api.On("api/client/client/501", r => "{\"ClientID\":501,\"Firstname\":\"Ann\",\"Active\":true,\"AgentID\":4,\"CountryID\":1}");
            // Companies answer after 500 ms, so Next can run before they arrive.
            api.On("api/client/clientcompanies", r => { Thread.Sleep(500); return "[]"; });
            api.On("api/client/clientcompanyReps", r => "[]");
            api.On("api/client/ClientProperties", r => "[]");
            // The check echoes the sent client back unchanged.
            api.On("api/client/checkClientErrors", r => r.Body);

            // The screen is built after the UI helper starts, and waits use PumpUntil instead of
            // WaitFor.
            Part017.UiThread.Start();
            var vm = new ClientScreen();
            // The stand-in answers one request at a time, in the order they reach it, so the
            // companies may come before the client or after Next: the list is replaced once by
            // the check and once by the companies' own reply.
            int replaced = 0;
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "ClientCompanyList") replaced++; };
            vm.EditClient(501);
            Part017.UiThread.PumpUntil(() => vm.Client != null, "the client did not load");
            // Runs before the delayed companies reply has been handled.
            vm.NextCommand.Execute();

            // The check is sent with an empty company list rather than waiting for the companies.
            Assert.Contains("\"ClientCompanies\":[]", Sent(api, "api/client/checkClientErrors").Body);
            // Next moves to the second tab.
            Assert.Equal(1, vm.SelectedTabIndex);
            Part017.UiThread.PumpUntil(() => replaced == 2 && vm.ClientPropertyList != null
                && vm.StaffSearch != null && vm.Companies != null && vm.Countries != null, "the client's lists did not load");
        }

        [Fact]
        public void An_inactive_client_is_activated_only_with_client_maintenance_through_the_editor()
        {
            bool active = false;
            // The active flag is read when each request arrives, so a reload after the editor runs
            // returns an active client.
            api.On("api/client/client/501", r => "{\"ClientID\":501,\"Active\":" + (active ? "true" : "false") + "}");
            var vm = new InactiveScreen(501);
            int closed = 0;
            vm.CloseView += (s, e) => closed++;
            int edits = 0;
            vm.Editor = () => { edits++; active = true; };

            FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { ClientMaintenancePerm = false };
            // Without the permission the editor is not opened and one message is shown.
            vm.ActivateCommand.Execute();
            Assert.Equal(0, edits);
            Assert.Single(vm.Messages);

            FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { ClientMaintenancePerm = true };
            vm.ActivateCommand.Execute();
            Assert.Equal(1, edits);
            // After the editor the client is reloaded as active and the view closes once.
            Assert.True(vm.Client.Active);
            Assert.Equal(1, closed);
        }
    }
}
