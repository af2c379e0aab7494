/*
 * Drives the lookup-maintenance view models against a LabApiStandIn, with small screen subclasses
 * that record messages and answer the save prompt with a fixed Yes or No instead of opening
 * dialogs. Most view models finish their loads off the test thread, so tests poll with the WaitFor
 * imported from ClientTests and then read the sent requests back through Sent and api.RequestsTo.
 * Route handlers often echo the posted body, or change a captured local so a later reload returns
 * the saved state, which lets a test tell a reload from the original load. Where a public command
 * goes through a WPF message box, the test calls the private method or field behind it by
 * reflection.
 */
using System;
using System.Linq;
using System.Threading;
using NorvoVio.ViewModels;
using Xunit;
using static Enterprise.Tests.Part029.ClientTests;

namespace Enterprise.Tests.Part029
{
    // Table maintenance through api/lookupmaintenance/*: each entity kind lists, loads the picked
    // record, updates it and adds new ones from its add window. Countries take the shared path;
    // agent-scoped kinds (companies here) differ in that the list and a new record carry the
    // agent chosen first; ordered kinds under an animal type (breeds here) are listed per animal
    // type and agent and reordered by saving the whole list. ICD records take the shared path over
    // api/ICD/*; mob event types, like stock conditions, save the picked entry and put the server's
    // copy in its place.
    [Collection("WebFactory.UrlBase")]
    public class TableMaintenanceTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        public TableMaintenanceTests()
        {
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
        }

        public void Dispose()
        {
            api.Dispose();
        }

        /// <summary>
        /// Records the last message and whether the save prompt came up, and always answers No.
        /// </summary>
        private class CountryScreen : CountryViewModel
        {
            public string Message;
            public bool AskedToSave;
            protected override void ShowMessage(string text) { Message = text; }
            protected override bool? AskSaveChanges() { AskedToSave = true; return false; }
        }

        /// <summary>
        /// Same recording, but answers Yes, so a switch with unsaved edits saves first.
        /// </summary>
        private class CountrySavingScreen : CountryScreen
        {
            protected override bool? AskSaveChanges() { AskedToSave = true; return true; }
        }

        private class AddCountryScreen : AddCountryViewModel
        {
            protected override void ShowMessage(string text) { }
        }

        /// <summary>
        /// The agent id passed in is used by the base class when listing breeds; the prompt answers
        /// No.
        /// </summary>
        private class BreedScreen : BreedViewModel
        {
            public bool AskedToSave;
            public BreedScreen(int agentId) : base(agentId) { }
            protected override void ShowMessage(string text) { }
            protected override bool? AskSaveChanges() { AskedToSave = true; return false; }
        }

        private class AddCompanyScreen : AddCompanyViewModel
        {
            public AddCompanyScreen(int agentId) : base(agentId) { }
            protected override void ShowMessage(string text) { }
        }

        private class ICDRecordScreen : ICDRecordViewModel
        {
            public string Message;
            public bool AskedToSave;
            /// <summary>
            /// The prompt answer is settable per test; false stands for No, true for Yes, and null
            /// is also allowed by the hook's type.
            /// </summary>
            public bool? Answer = false;
            protected override void ShowMessage(string text) { Message = text; }
            protected override bool? AskSaveChanges() { AskedToSave = true; return Answer; }
            protected override void FilterRecords() { }
        }

        private class MobEventTypeScreen : MobEventTypeViewModel
        {
            public string Message;
            public bool AskedToSave;
            protected override void ShowMessage(string text) { Message = text; }
            protected override bool? AskSaveChanges() { AskedToSave = true; return false; }
        }

        [Fact]
        public void A_kind_is_listed_its_picked_record_updated_in_the_list_and_a_new_one_added()
        {
            api.On("api/lookupmaintenance/Countries", r => "[{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\"},{\"CountryID\":2,\"EnglishShortName\":\"Australia\"}]");
            // Only countryID=2 returns the second country; any other query returns the first.
            api.On("api/lookupmaintenance/Country", r => r.PathAndQuery.Contains("countryID=2")
                ? "{\"CountryID\":2,\"EnglishShortName\":\"Australia\"}" : "{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\"}");
            // Echoing the body means the update succeeds with exactly the values sent.
            api.On("api/lookupmaintenance/updateCountry", r => r.Body);
            // The add reply assigns id 3 by rewriting the 0 in the posted body.
            api.On("api/lookupmaintenance/addCountry", r => r.Body.Replace("\"CountryID\":0", "\"CountryID\":3"));

            var vm = new CountryScreen();
            WaitFor(() => vm.Countries != null);
            // Picking an entry loads that record from the Country route.
            vm.SelectedCountry = vm.Countries[1];
            WaitFor(() => vm.Country != null);
            vm.Country.EnglishShortName = "Commonwealth of Australia";
            vm.UpdateCommand.Execute();
            // Picking the saved entry again reloads it.
            WaitFor(() => vm.Message != null && api.Requests.Count(r => r.PathAndQuery.Contains("countryID=2")) == 2);

            Assert.Contains("\"CountryID\":2", Sent(api, "updateCountry").Body);
            Assert.Equal("Country Updated", vm.Message);
            // The listed entry shows the new name, not the one loaded at the start.
            Assert.Equal("Commonwealth of Australia", vm.Countries[1].EnglishShortName);
            Assert.False(vm.HasChanges());
            // The reload after the save is not treated as a switch, so no prompt.
            Assert.False(vm.AskedToSave);

            var add = new AddCountryScreen();
            // Creates the new country the add screen edits; CountryAdded is raised after the
            // server's reply.
            add.LoadNewCountry();
            bool added = false;
            add.CountryAdded += (s, e) => added = true;
            add.Country.EnglishShortName = "Fiji";
            add.AddCommand.Execute();
            WaitFor(() => added);
            Assert.Contains("\"EnglishShortName\":\"Fiji\"", Sent(api, "addCountry").Body);
            // The server-assigned 3 is taken into the add screen's country.
            Assert.Equal(3, add.Country.CountryID);
        }

        [Fact]
        public void A_second_update_while_a_save_runs_sends_nothing_and_a_switch_answered_yes_loads_only_the_chosen_entry()
        {
            api.On("api/lookupmaintenance/Countries", r => "[{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\"},{\"CountryID\":2,\"EnglishShortName\":\"Australia\"}]");
            api.On("api/lookupmaintenance/Country", r => r.PathAndQuery.Contains("countryID=2")
                ? "{\"CountryID\":2,\"EnglishShortName\":\"Australia\"}" : "{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\"}");
            // The update is held for 300 ms, so the second Execute below arrives while the first
            // save is still running.
            api.On("api/lookupmaintenance/updateCountry", r => { Thread.Sleep(300); return r.Body; });
            Func<int, int> loads = id => api.Requests.Count(r => r.PathAndQuery.Contains("countryID=" + id));

            var vm = new CountrySavingScreen();
            WaitFor(() => vm.Countries != null);
            vm.SelectedCountry = vm.Countries[1];
            WaitFor(() => vm.Country != null);
            vm.Country.EnglishShortName = "Commonwealth of Australia";
            vm.UpdateCommand.Execute();
            // Runs while the first save is pending; only one update must reach the server.
            vm.UpdateCommand.Execute();
            WaitFor(() => vm.Message == "Country Updated" && loads(2) >= 2);
            // Gives any late second update time to show up before counting.
            Thread.Sleep(1000);
            Assert.Single(api.RequestsTo("api/lookupmaintenance/updateCountry"));

            // Yes saves the edited entry first; the chosen one is then the only one loaded.
            vm.Country.EnglishShortName = "Oz";
            vm.SelectedCountry = vm.Countries[0];
            WaitFor(() => loads(1) == 1 && vm.Country.CountryID == 1);
            // Time for any extra load of country 2 to appear before the counts are checked.
            Thread.Sleep(500);
            Assert.True(vm.AskedToSave);
            Assert.Equal(2, api.RequestsTo("api/lookupmaintenance/updateCountry").Count);
            // Still 2, so the save made for the switch did not reload country 2.
            Assert.Equal(2, loads(2));
            Assert.Same(vm.Countries[0], vm.SelectedCountry);
        }

        [Fact]
        public void Products_are_not_moved_while_none_is_listed_or_none_is_selected()
        {
            api.On("api/lookupmaintenance/Products", "[]");
            var empty = new ProductViewModel();
            WaitFor(() => empty.Products != null);
            // Both moves run on an empty list without throwing.
            empty.EarlierSortCommand.Execute();
            empty.LaterSortCommand.Execute();

            // The second view model is answered with the two-product list.
            api.On("api/lookupmaintenance/Products", "[{\"ProductID\":1,\"SortOrder\":1},{\"ProductID\":2,\"SortOrder\":2}]");
            var vm = new ProductViewModel();
            WaitFor(() => vm.Products != null);
            vm.EarlierSortCommand.Execute();
            vm.LaterSortCommand.Execute();
            // With nothing selected the moves leave the order as listed.
            Assert.Equal(new[] { 1, 2 }, vm.Products.Select(p => p.ProductID));
        }

        [Fact]
        public void A_save_the_server_rejects_is_not_reported_as_done_and_drops_the_switch_it_was_made_for()
        {
            // Captured by the route handlers; the accepted update reassigns it, so later Country
            // loads return the saved name.
            string name = "Australia";
            api.On("api/lookupmaintenance/Countries", r => "[{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\"},{\"CountryID\":2,\"EnglishShortName\":\"Australia\"}]");
            api.On("api/lookupmaintenance/Country", r => "{\"CountryID\":2,\"EnglishShortName\":\"" + name + "\"}");
            // An empty name is answered with a validation error; any other name is accepted and
            // echoed with the new name.
            api.On("api/lookupmaintenance/updateCountry", r => r.Body.Contains("\"EnglishShortName\":\"\"")
                ? "{\"CountryID\":2,\"EnglishShortName\":\"\",\"ValidationErrors\":{\"EnglishShortName\":\"Required\"}}"
                : "{\"CountryID\":2,\"EnglishShortName\":\"" + (name = "Commonwealth of Australia") + "\"}");

            var vm = new CountrySavingScreen();
            WaitFor(() => vm.Countries != null);
            vm.SelectedCountry = vm.Countries[1];
            WaitFor(() => vm.Country != null);
            var changes = new System.Collections.Concurrent.ConcurrentQueue<string>();
            vm.PropertyChanged += (s, e) => changes.Enqueue(e.PropertyName);

            // Picking another country with an unsaved edit saves it first; the server rejects it
            // and the list goes back to the edited country.
            vm.Country.EnglishShortName = "";
            vm.SelectedCountry = vm.Countries[0];
            // SelectedCountry changes twice: once to the country picked and once back to the
            // edited one when the save is refused.
            WaitFor(() => changes.Count(n => n == "SelectedCountry") == 2);
            // No success message for the refused save.
            Assert.Null(vm.Message);
            Assert.Same(vm.Countries[1], vm.SelectedCountry);

            // A later plain save stays on the saved country and loads it again.
            vm.Country.EnglishShortName = "Commonwealth of Australia";
            vm.UpdateCommand.Execute();
            // Waits for the save's reply and the reload of the saved country.
            WaitFor(() => changes.Count(n => n == "Country") >= 3);
            Assert.Equal("Country Updated", vm.Message);
            Assert.Equal(2, vm.SelectedCountry.CountryID);
            // Two loads in all, the first pick and the reload after the plain save, so the refused
            // switch never loaded country 1.
            Assert.Equal(2, api.RequestsTo("api/lookupmaintenance/Country").Count);
        }

        [Fact]
        public void An_agent_scoped_kind_lists_and_adds_for_the_chosen_agent()
        {
            api.On("api/lookupmaintenance/Companies", r => "[{\"CompanyID\":4,\"CompanyName\":\"Vets Ltd\",\"AgentID\":7}]");
            api.On("api/lookupmaintenance/addCompany", r => r.Body.Replace("\"CompanyID\":0", "\"CompanyID\":8"));

            var list = new CompanyViewModel(7);
            WaitFor(() => list.Companies != null);
            // The list request is scoped by the agent passed to the constructor.
            Assert.Contains("AgentID=7", Sent(api, "api/lookupmaintenance/Companies").PathAndQuery);
            Assert.Equal("Vets Ltd", list.Companies.Single().CompanyName);

            var add = new AddCompanyScreen(7);
            bool added = false;
            add.CompanyAdded += (s, e) => added = true;
            add.Company.CompanyName = "Farm Vets";
            add.AddCommand.Execute();
            WaitFor(() => added);
            var body = Sent(api, "addCompany").Body;
            Assert.Contains("\"AgentID\":7", body);
            // The posted company carries agent 7 and is active although the test set only the
            // name.
            Assert.Contains("\"Active\":true", body);
            // The id comes from the add reply, which rewrites 0 to 8.
            Assert.Equal(8, add.Company.CompanyID);
        }
    
        [Fact]
        public void An_ordered_kind_is_listed_per_animal_type_and_agent_and_a_reorder_saves_the_whole_list()
        {
            api.On("api/lookupmaintenance/animaltypes", r => "[{\"AnimalTypeID\":1}]");
            // The server lists Romney (order 2) before Merino (order 1); the screen shows them by
            // SortOrder.
            api.On("api/lookupmaintenance/AnimalBreeds", r => "[{\"BreedID\":11,\"BreedName\":\"Romney\",\"SortOrder\":2},{\"BreedID\":10,\"BreedName\":\"Merino\",\"SortOrder\":1}]");
            // Becomes 1 once the list is saved, so a reload of the open breed shows the saved
            // order.
            int romneyOrder = 2;
            api.On("api/lookupmaintenance/Breed", r => "{\"BreedID\":11,\"BreedName\":\"Romney\",\"SortOrder\":" + romneyOrder + "}");
            api.On("api/lookupmaintenance/updatebreedlist", r => { romneyOrder = 1; return r.Body; });

            var vm = new BreedScreen(7);
            WaitFor(() => vm.AnimalTypes != null);
            vm.SelectedAnimalType = vm.AnimalTypes.Single();
            WaitFor(() => vm.Breeds != null);
            // Breeds are requested for the picked animal type and the screen's agent.
            Assert.Contains("animaltypeId=1&AgentID=7", Sent(api, "AnimalBreeds").PathAndQuery);
            Assert.Equal(new[] { "Merino", "Romney" }, vm.Breeds.Select(b => b.BreedName));

            vm.SelectedBreed = vm.Breeds[1];
            WaitFor(() => vm.Breed != null);
            // Enters reorder mode; Earlier then moves the selected Romney above Merino.
            vm.ChangeOrderCommand.Execute();
            vm.EarlierSortCommand.Execute();
            Assert.Equal(new[] { "Romney", "Merino" }, vm.Breeds.Select(b => b.BreedName));
            // Posts the whole list, not just the moved breed.
            vm.SaveAllCommand.Execute();
            // The saved list comes back, and the open breed is loaded again from it.
            WaitFor(() => !vm.BreedOrderChange && vm.Breed != vm.SelectedBreed);

            Assert.Contains("\"BreedID\":11,\"BreedName\":\"Romney\"", Sent(api, "updatebreedlist").Body);
            // The echoed list comes back numbered 1 and 2 in its new order, so the sort orders
            // were renumbered before sending.
            Assert.Equal(new[] { 1, 2 }, vm.Breeds.Select(b => b.SortOrder));
            // The reloaded breed shows order 1 from the Breed route.
            Assert.Equal(1, vm.Breed.SortOrder);
            Assert.Equal(11, vm.SelectedBreed.BreedID);
            // Reordering and saving do not bring up the save prompt.
            Assert.False(vm.AskedToSave);
        }

        [Fact]
        public void ICD_records_are_listed_and_the_picked_one_is_edited_and_saved_over_the_ICD_api()
        {
            api.On("api/ICD/ICDRecords", r => "[{\"ICDRecordId\":1,\"MeldatroSerial\":\"MI-0001\",\"CysavelID\":11},{\"ICDRecordId\":2,\"MeldatroSerial\":\"MI-0002\",\"CysavelID\":12}]");
            string comments = "bench";
            // Only record 2 may be loaded; any other id gets a null reply.
            api.On("api/ICD/ICDRecord", r => r.Query("icdRecordID") == "2"
                ? "{\"ICDRecordId\":2,\"MeldatroSerial\":\"MI-0002\",\"CysavelID\":12,\"Comments\":\"" + comments + "\",\"Active\":true}" : null);
            api.On("api/ICD/ReturnMicroiLogsView", "[]");
            // Accepts the save and makes later loads of the record return the saved comments.
            api.On("api/ICD/UpdateICDRecord", r => { comments = "field unit"; return r.Body; });

            var vm = new ICDRecordScreen();
            WaitFor(() => vm.ICDRecords != null);
            vm.SelectedICDRecord = vm.ICDRecords[1];
            WaitFor(() => vm.ICDRecord != null && vm.MicroiLogs != null);
            Assert.Equal("bench", vm.ICDRecord.Comments);

            vm.ICDRecord.Comments = "field unit";
            Assert.True(vm.HasChanges());
            // Kept so the wait below can tell the logs were loaded again by reference.
            var logs = vm.MicroiLogs;
            vm.UpdateCommand.Execute();
            // The saved record replaces the listed one, which is picked and loaded again with its logs.
            WaitFor(() => vm.Message != null && api.RequestsTo("api/ICD/ICDRecord").Count == 2 && vm.ICDRecord.Comments == "field unit" && !vm.HasChanges() && vm.MicroiLogs != logs);

            var sent = Sent(api, "api/ICD/UpdateICDRecord").Body;
            Assert.Contains("\"ICDRecordId\":2", sent);
            Assert.Contains("\"Comments\":\"field unit\"", sent);
            Assert.Equal("ICDRecord Updated", vm.Message);
            // The listed entry shows the saved comments.
            Assert.Equal("field unit", vm.ICDRecords[1].Comments);
            // The selection is the listed entry itself, so list and selection stay in step.
            Assert.Same(vm.ICDRecords[1], vm.SelectedICDRecord);
            Assert.False(vm.AskedToSave);
        }

        [Fact]
        public void An_ICD_record_saved_after_the_list_was_loaded_again_replaces_its_entry_in_the_new_list()
        {
            api.On("api/ICD/ICDRecords", r => "[{\"ICDRecordId\":1,\"MeldatroSerial\":\"MI-0001\"},{\"ICDRecordId\":2,\"MeldatroSerial\":\"MI-0002\"}]");
            string comments = "bench";
            api.On("api/ICD/ICDRecord", r => "{\"ICDRecordId\":2,\"MeldatroSerial\":\"MI-0002\",\"Comments\":\"" + comments + "\"}");
            api.On("api/ICD/ReturnMicroiLogsView", "[]");
            api.On("api/ICD/UpdateICDRecord", r => { comments = "field unit"; return r.Body; });

            var vm = new ICDRecordScreen();
            int loads = 0;
            // Each load of a record sets OrigICDRecord, so counting its notifications counts
            // loads.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "OrigICDRecord") loads++; };
            WaitFor(() => vm.ICDRecords != null);
            vm.SelectedICDRecord = vm.ICDRecords[1];
            WaitFor(() => loads == 1 && vm.MicroiLogs != null);

            // The list is loaded again (as after the add window), so the picked entry is not in it.
            vm.ICDRecords = new NorvoVio.Models.ICDRecordCollection { new NorvoVio.Models.ICDRecord { ICDRecordId = 1 }, new NorvoVio.Models.ICDRecord { ICDRecordId = 2 } };
            vm.ICDRecord.Comments = "field unit";
            var logs = vm.MicroiLogs;
            vm.UpdateCommand.Execute();
            // The save's baseline and the reload of the saved record.
            WaitFor(() => loads == 3 && vm.MicroiLogs != logs);

            Assert.Equal("ICDRecord Updated", vm.Message);
            // The entry with the saved id in the new list is replaced.
            Assert.Equal("field unit", vm.ICDRecords[1].Comments);
            Assert.Same(vm.ICDRecords[1], vm.SelectedICDRecord);
        }

        [Fact]
        public void A_pick_left_behind_by_a_refused_ICD_record_save_is_not_taken_by_the_next_save()
        {
            api.On("api/ICD/ICDRecords", r => "[{\"ICDRecordId\":1,\"MeldatroSerial\":\"MI-0001\"},{\"ICDRecordId\":2,\"MeldatroSerial\":\"MI-0002\"}]");
            // Returns whichever record the query names, so a load of record 2 would be seen in the
            // request log.
            api.On("api/ICD/ICDRecord", r => "{\"ICDRecordId\":" + r.Query("icdRecordID") + ",\"Comments\":\"bench\"}");
            api.On("api/ICD/ReturnMicroiLogsView", "[]");
            // The server refuses the first save and takes the second.
            int saves = 0;
            // The first save is answered with a comments error added to the posted body; the
            // second has that error removed again.
            api.On("api/ICD/UpdateICDRecord", r => ++saves == 1
                ? r.Body.Replace("\"ValidationErrors\":{}", "\"ValidationErrors\":{\"comments\":\"Too long\"}")
                : r.Body.Replace("\"ValidationErrors\":{\"comments\":\"Too long\"}", "\"ValidationErrors\":{}"));

            // Answers Yes, so the switch below saves first.
            var vm = new ICDRecordScreen { Answer = true };
            int loads = 0, picks = 0;
            // Counts record loads and pick changes to follow the refused switch.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "OrigICDRecord") loads++; if (e.PropertyName == "SelectedICDRecord") picks++; };
            WaitFor(() => vm.ICDRecords != null);
            vm.SelectedICDRecord = vm.ICDRecords[0];
            WaitFor(() => loads == 1 && vm.MicroiLogs != null);

            vm.ICDRecord.Comments = "field unit";
            // A switch with unsaved edits: Yes saves them first, and the server refuses that save.
            vm.SelectedICDRecord = vm.ICDRecords[1];
            // The refused save puts the pick back on the first record (cleared, then restored).
            WaitFor(() => saves == 1 && picks == 3);
            var logs = vm.MicroiLogs;
            // A plain save of the still-open record 1, which the server now accepts.
            vm.UpdateCommand.Execute();
            WaitFor(() => loads >= 3 && vm.MicroiLogs != logs);

            Assert.True(vm.AskedToSave);
            // The selection stays on record 1 after the accepted save.
            Assert.Equal(1, vm.SelectedICDRecord.ICDRecordId);
            // The abandoned pick of record 2 is never loaded by the later save.
            Assert.DoesNotContain(api.RequestsTo("api/ICD/ICDRecord"), r => r.Query("icdRecordID") == "2");
        }

        [Fact]
        public void Mob_event_types_are_listed_renamed_and_saved_and_a_new_one_is_added()
        {
            api.On("api/lookupmaintenance/mobeventtypes", r => "[{\"MobEventTypeId\":1,\"EventTypeName\":\"Drenched\"},{\"MobEventTypeId\":2,\"EventTypeName\":\"Weighed\"}]");
            api.On("api/lookupmaintenance/savemobeventtype", r => r.Body);

            var vm = new MobEventTypeScreen();
            // The first listed type is selected once the list has loaded.
            WaitFor(() => vm.SelectedMobEventType != null);
            Assert.Equal(new[] { "Drenched", "Weighed" }, vm.MobEventTypes.Select(t => t.EventTypeName));

            vm.SelectedMobEventType = vm.MobEventTypes[1];
            // The edit is made on the list entry itself.
            vm.SelectedMobEventType.EventTypeName = "Weighed (kg)";
            vm.SaveCommand.Execute();
            WaitFor(() => vm.Message != null);

            // The save posts the edited type with its id.
            Assert.Contains("\"MobEventTypeId\":2,\"EventTypeName\":\"Weighed (kg)\"", Sent(api, "savemobeventtype").Body);
            Assert.Equal("Save Complete", vm.Message);
            // The server's copy takes the entry's place and stays selected.
            Assert.Same(vm.MobEventTypes[1], vm.SelectedMobEventType);
            Assert.Equal("Weighed (kg)", vm.MobEventTypes[1].EventTypeName);

            // The saved item has no edits, so a new one is picked without a prompt.
            vm.NewMobEventTypeCommand.Execute();
            // A third, new entry is added and selected.
            Assert.Equal(3, vm.MobEventTypes.Count);
            Assert.Same(vm.MobEventTypes[2], vm.SelectedMobEventType);
            Assert.False(vm.AskedToSave);
        }

        [Fact]
        public void Answering_No_on_a_switch_discards_the_edits_of_the_item_left()
        {
            api.On("api/lookupmaintenance/mobeventtypes", r => "[{\"MobEventTypeId\":1,\"EventTypeName\":\"Drenched\"},{\"MobEventTypeId\":2,\"EventTypeName\":\"Weighed\"}]");

            var vm = new MobEventTypeScreen();
            WaitFor(() => vm.SelectedMobEventType != null);
            // Held so its name can be checked after the switch.
            var drenched = vm.SelectedMobEventType;
            drenched.EventTypeName = "Drenched twice";
            // Answered No; the switch completes within the setter, so no wait is needed.
            vm.SelectedMobEventType = vm.MobEventTypes[1];

            Assert.True(vm.AskedToSave);
            Assert.Same(vm.MobEventTypes[1], vm.SelectedMobEventType);
            // The left entry's name is put back to its loaded value.
            Assert.Equal("Drenched", drenched.EventTypeName);
        }

        [Fact]
        public void Product_links_per_animal_type_are_emptied_when_the_animal_type_is_cleared()
        {
            api.On("api/lookupmaintenance/returnActiveAnimalTypes", r => "[{\"AnimalTypeID\":1}]");
            api.On("api/lookupmaintenance/returnProductsNotLinkedByAT", r => "[{\"ProductID\":5}]");
            api.On("api/lookupmaintenance/returnProductsByAT", r => "[{\"ProductID\":7}]");

            var vm = new AnimalTypeProductViewModel(7);
            WaitFor(() => vm.AnimalTypes != null);
            vm.SelectedAnimalType = vm.AnimalTypes.Single();
            WaitFor(() => vm.Products != null && vm.AnimalTypeProducts != null);
            // Unlinked products are requested for the animal type and the agent.
            Assert.Contains("AnimalTypeID=1&AgentID=7", Sent(api, "returnProductsNotLinkedByAT").PathAndQuery);

            // Clearing the animal type empties both product lists at once.
            vm.SelectedAnimalType = null;
            Assert.Null(vm.Products);
            Assert.Null(vm.AnimalTypeProducts);
        }

        [Fact]
        public void A_service_type_added_from_the_editor_takes_the_servers_copy_and_later_edits_are_seen()
        {
            api.On("api/lookupmaintenance/ServiceTypes", "[]");
            // The add reply assigns id 9 by rewriting the 0 in the posted body.
            api.On("api/lookupmaintenance/addServiceType", r => r.Body.Replace("\"ServiceTypeID\":0", "\"ServiceTypeID\":9"));

            var vm = new ServiceTypeViewModel();
            WaitFor(() => vm.ServiceTypes != null);
            vm.ServiceType = new NorvoVio.Models.ServiceType { ServiceName = "Shearing" };
            // What the Add button runs once a name is given; its name check names WPF's MessageBox,
            // which Mono does not load.
            typeof(ServiceTypeViewModel).GetMethod("AddServiceType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(vm, null);
            // The server's copy, with id 9, becomes the edited service type.
            WaitFor(() => vm.ServiceType.ServiceTypeID == 9);
            // Straight after the add, the type counts as saved.
            Assert.False(vm.HasChanges());

            // An edit after the add is seen, so closing offers to save it.
            vm.ServiceType.ServiceName = "Crutching";
            // The check reports the edit made after the add.
            Assert.True(vm.HasChanges());
        }

        private class ProductScreen : ProductViewModel
        {
            protected override void ShowMessage(string text) { }
        }

        private class ChemicalScreen : ChemicalViewModel
        {
            protected override void ShowMessage(string text) { }
        }

        [Fact]
        public void A_product_added_by_name_is_a_new_product_of_that_name()
        {
            // The listed product has id 1 and its own name.
            api.On("api/lookupmaintenance/Products", "[{\"ProductID\":1,\"ProductName\":\"FECPAK\",\"SortOrder\":1}]");
            api.On("api/lookupmaintenance/addProduct", r => r.Body.Replace("\"ProductID\":0", "\"ProductID\":2"));

            var vm = new ProductScreen();
            WaitFor(() => vm.Products != null);
            // The product open in the editor, then the name typed in the add box.
            vm.Product = vm.Products[0];
            vm.ProductName = "DrenchSmart";
            vm.AddCommand.Execute();
            WaitFor(() => api.RequestsTo("api/lookupmaintenance/addProduct").Any());

            var sent = Sent(api, "addProduct").Body;
            // A new product, id 0 with the typed name, is posted rather than the one open in the
            // editor.
            Assert.Contains("\"ProductID\":0", sent);
            Assert.Contains("\"ProductName\":\"DrenchSmart\"", sent);
            // The id from the reply ends up in the open product.
            WaitFor(() => vm.Product.ProductID == 2);
        }

        [Fact]
        public void A_chemical_save_the_server_rejects_keeps_the_edit_and_its_errors()
        {
            // UiThread comes from the Part017 tests; this view model's save is posted through it.
            Part017.UiThread.Start();
            api.On("api/lookupmaintenance/AllChemicals", "[{\"ChemicalID\":4,\"ChemicalName\":\"Abamectin\"}]");
            // Every update is answered with the name cleared and a required-name error.
            api.On("api/lookupmaintenance/updateChemical", "{\"ChemicalID\":4,\"ChemicalName\":\"\",\"ValidationErrors\":{\"chemicalname\":\"Required\"}}");

            var vm = new ChemicalScreen();
            Part017.UiThread.PumpUntil(() => vm.Chemicals != null, "the chemicals did not load");
            // The picked chemical as loaded, and the user's edit of it.
            vm.OrigChemical = new NorvoVio.Models.Chemical { ChemicalID = 4, ChemicalName = "Abamectin" };
            vm.Chemical = new NorvoVio.Models.Chemical { ChemicalID = 4, ChemicalName = "" };
            // What Save runs once a change is seen; its "no change" message names WPF's MessageBox.
            typeof(ChemicalViewModel).GetMethod("UpdateChemical", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(vm, null);
            // Waits until the save's reply has been handled.
            Part017.UiThread.PumpUntil(() => !vm.IsSaving, "the save was not answered");

            // The server's errors are on the edited chemical, the edit still counts as unsaved,
            // and the list was not loaded again.
            Assert.True(vm.Chemical.HasErrors);
            Assert.True(vm.HasChanges());
            Assert.Single(api.RequestsTo("api/lookupmaintenance/AllChemicals"));
        }

        [Fact]
        public void A_country_added_on_closing_is_listed_and_selected_and_the_view_then_closes()
        {
            api.On("api/lookupmaintenance/Countries", r => "[{\"CountryID\":1,\"EnglishShortName\":\"New Zealand\"},{\"CountryID\":2,\"EnglishShortName\":\"Australia\"}]");
            // Every Country load returns the new country with id 3.
            api.On("api/lookupmaintenance/Country", r => "{\"CountryID\":3,\"EnglishShortName\":\"Fiji\"}");
            api.On("api/lookupmaintenance/addCountry", r => r.Body.Replace("\"CountryID\":0", "\"CountryID\":3"));

            var vm = new CountryScreen();
            WaitFor(() => vm.Countries != null);
            bool closed = false;
            vm.CloseView += (s, e) => closed = true;
            vm.Country = new NorvoVio.Models.Country { EnglishShortName = "Fiji" };
            // What Yes on closing runs for a country not stored yet; CloseSave's prompt is WPF's.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The private flag that marks a save made on closing.
            typeof(CountryViewModel).GetField("_closeSave", flags).SetValue(vm, true);
            typeof(CountryViewModel).GetMethod("AddCountry", flags).Invoke(vm, null);
            // Returns as soon as the view closes, or early if a different country becomes selected
            // so the asserts report it.
            WaitFor(() => closed || (vm.SelectedCountry != null && vm.SelectedCountry.CountryID != 3));

            // The added country is in the list, selected, and the view then closed without asking
            // to save.
            Assert.Equal(3, vm.SelectedCountry.CountryID);
            Assert.Contains(vm.SelectedCountry, vm.Countries);
            Assert.True(closed);
            Assert.False(vm.AskedToSave);
        }
    }
}
