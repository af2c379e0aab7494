/*
 * Drives the submission-side view models (main-window barcode box, new submission, new sample,
 * count entry, recommendations, read-only and individual sample lists, and the add-samples window)
 * against a LabApiStandIn whose routes return fixed JSON, so each test checks both the requests
 * sent and the state that results. Nested subclasses override the protected ShowMessage and Open
 * hooks to record what would be shown or opened. Tests whose view models post work back through a
 * dispatcher call UiThread.Start and wait with UiThread.PumpUntil; the rest poll with
 * ClientTests.WaitFor. Bodies and paths are read back from api.Requests after the fact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Enterprise.Tests.Part017;
using Newtonsoft.Json.Linq;
using NorvoVio.Models;
using NorvoVio.Shared.ViewModels;
using NorvoVio.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part029
{
    // Test submissions as the main window and the submission windows drive their view models; the
    // windows (WPF) are recorded instead of opened, and so are message boxes.
    [Collection("WebFactory.UrlBase")]
    public class SubmissionTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();

        public SubmissionTests()
        {
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
        }

        public void Dispose()
        {
            api.Dispose();
        }

        /// <summary>
        /// Opened stays 0 until OpenTestSubmission is reached, which is why the barcode test polls
        /// for a non-zero value rather than a flag.
        /// </summary>
        private class MainWindowModel : MainWindowViewModel
        {
            public readonly List<string> Shown = new List<string>();
            public int Opened;
            protected override void ShowMessage(string message) { Shown.Add(message); }
            /// <summary>
            /// Stores the lab id it is handed instead of opening the submission window.
            /// </summary>
            protected override void OpenTestSubmission(int labId) { Opened = labId; }
        }

        /// <summary>
        /// OpenTestSubmission reads TestSubmission.LabID when it runs, so Opened holds the id of
        /// the submission as it stands after the add, here the 120 the server returned.
        /// </summary>
        private class SubmissionModel : TestSubmissionViewModel
        {
            public readonly List<string> Shown = new List<string>();
            public int Opened;
            protected override void ShowMessage(string message) { Shown.Add(message); }
            protected override void OpenTestSubmission() { Opened = TestSubmission.LabID; }
            protected override void GroupBreedList() { }
        }

        private class SampleModel : SampleViewModel
        {
            public readonly List<string> Shown = new List<string>();
            protected override void ShowMessage(string message) { Shown.Add(message); }
        }

        /// <summary>
        /// The caption is dropped; only the message text is compared.
        /// </summary>
        private class RecommendationsModel : RecommendationsViewModel
        {
            public readonly List<string> Shown = new List<string>();
            protected override void ShowMessage(string message, string caption) { Shown.Add(message); }
        }

        [Fact]
        public void Barcode_box_opens_the_submission_it_names_and_says_when_none_is_found()
        {
            UiThread.Start();
            // Only a lookup ending in labID=120 gets "true"; 121 gets "false", which is what
            // produces the not-found message at the end.
            api.On("api/StaffSubmission/TestSubmissionExists", r => r.PathAndQuery.EndsWith("labID=120") ? "true" : "false");
            var vm = new MainWindowModel();
            // Stops the runtime from running this view model's finalizer.
            GC.SuppressFinalize(vm);

            // Entered in lower case, yet the lookup is for labID=120 and Opened becomes 120, so
            // the prefix's case does not affect the lab id.
            vm.BarcodeText = "@l120";
            vm.BarcodeEnteredCommand.Execute();
            // The box is emptied once the code is accepted for lookup.
            Assert.Null(vm.BarcodeText);
            // A second code while the first is looked up waits and keeps its text.
            vm.BarcodeText = "@L121";
            vm.BarcodeEnteredCommand.Execute();
            Assert.Equal("@L121", vm.BarcodeText);
            // Pumps queued UI work until the first lookup's window would have opened.
            UiThread.PumpUntil(() => vm.Opened != 0, "the submission window was not opened");
            Assert.Equal(120, vm.Opened);

            // The box still holds @L121, so running the command again looks that code up now that
            // the first lookup is done.
            vm.BarcodeEnteredCommand.Execute();
            UiThread.PumpUntil(() => vm.Shown.Count == 2, "no not-found message");
            // Exactly these two messages in this order: the wait notice and the not-found notice
            // naming 121.
            Assert.Equal(new[] { "Locating search. " + Environment.NewLine + "Please wait.", "Submission 121 not found" }, vm.Shown);
        }

        [Fact]
        public void A_new_test_for_a_client_fills_its_choices_and_is_added_then_opened()
        {
            UiThread.Start();
            api.On("api/client/client/5", r => "{\"ClientID\":5,\"PropertyName\":\"Home\"}");
            api.On("api/staffsubmission/CompanyByClientId", r => "[{\"CompanyID\":3}]");
            // An empty reply for the reps still lets the rest of the choices load.
            api.On("api/staffsubmission/RepByCompanyIdandClientId", r => "");
            api.On("api/staffsubmission/PropertyByClientID", r => "[{\"PropertyID\":9,\"PropertyName\":\"Back block\"}]");
            api.On("api/staffSubmission/returnProductsByACID", r => "[{\"ProductID\":4}]");
            api.On("api/staffsubmission/LabServiceTypeByCompanyIdandClientId", r => "[{\"ServiceTypeID\":2}]");
            api.On("api/staffsubmission/AnimalTypesByServiceTypeCompanyClientIDs", r => "[{\"AnimalTypeID\":1}]");
            api.On("api/label/returnActiveLabelsByAnimalTypeID", r => "[]");
            api.On("api/staffsubmission/BreedsByATIdandClientId", r => "[{\"BreedID\":6,\"BreedName\":\"Romney\"}]");
            api.On("api/staffsubmission/AnimalStockClasses", r => "[]");
            api.On("api/staffsubmission/addTestSubmission", r => "{\"LabID\":120,\"ClientID\":5}");

            var vm = new SubmissionModel();
            GC.SuppressFinalize(vm);
            int added = 0;
            vm.TestSubmissionAdded += (s, e) => added++;
            // Starts the chain of loads for client 5; the choices arrive asynchronously, hence the
            // pump below.
            vm.NewTestSubmission(5);

            UiThread.PumpUntil(() => vm.SelectedProduct != null && vm.Breeds != null && vm.Properties != null, "the choices did not load");
            // Both lists start with an entry that is not a server row: "Add New..." for breeds and
            // the client's own property name ("Home", from the client record) for properties, so
            // the server's rows sit at index 1.
            Assert.Equal("Add New...", vm.Breeds[0].BreedName);
            Assert.Equal("Home", vm.Properties[0].PropertyName);
            vm.SelectedBreed = vm.Breeds[1];
            vm.SelectedProperty = vm.Properties[1];

            vm.SaveCommand.Execute();
            UiThread.PumpUntil(() => added == 1, "the submission was not added");
            var sent = JObject.Parse(api.Requests.First(r => r.PathAndQuery.Contains("addTestSubmission")).Body);
            // Traced: client 5 from the call, company 3, service type 2, animal type 1 and product
            // 4 from the only row of each reply, breed 6 and property 9 from the picks above; the
            // posted body must carry all seven in that mapping.
            Assert.Equal(new[] { 5, 3, 2, 1, 4, 6, 9 }, new[] { "ClientID", "CompanyID", "ServiceTypeID", "AnimalTypeID", "ProductID", "BreedID", "PropertyID" }.Select(k => (int)sent[k]));
            // 120 comes from the addTestSubmission reply, so the opened submission is the server's
            // copy.
            Assert.Equal(120, vm.Opened);
            // Saving has finished and cleared the busy flag before the added event is seen.
            Assert.False(vm.IsSaving);
            Assert.Empty(vm.Shown);
        }
        [Fact]
        public void A_sample_is_added_to_a_submission_with_its_mob_and_type()
        {
            UiThread.Start();
            api.On("api/sample/returnMobsByLabID", r => "[{\"MobID\":11,\"MobName\":\"Ewes\"}]");
            api.On("api/sample/returnAnimalTypeByLabID", r => "{\"AnimalTypeID\":1}");
            api.On("api/staffsubmission/returnSampleTypesByLabID", r => "[{\"SampleTypeID\":2},{\"SampleTypeID\":3}]");
            api.On("api/sample/DrenchesByLabIDandSampleID", r => "[]");
            api.On("api/label/returnActiveLabelsByLabID", r => "[]");
            api.On("api/sample/returnPaddocksByLabId", r => "[]");
            api.On("api/lookupmaintenance/stockconditions", r => "[]");
            api.On("api/OfflineDataSync/Genders", r => "[]");
            api.On("api/staffsubmission/AnimalStockClassesByLabId", r => "[]");
            api.On("api/sample/SampleParticleTypeGroupTotal", r => "[]");
            // A JSON string literal, so the comment loads as an empty string rather than null.
            api.On("api/staffsubmission/TestSubmissionComment", r => "\"\"");
            api.On("api/sample/addSample", r => "{\"SampleID\":77,\"LabID\":120,\"MobID\":11,\"SampleTypeID\":3}");

            var vm = new SampleModel();
            GC.SuppressFinalize(vm);
            int added = 0;
            vm.SampleAdded += (s, e) => added++;
            // Loads the sample's choices for lab 120; Mobs and SampleTypes are filled
            // asynchronously.
            vm.NewSample(120);
            UiThread.PumpUntil(() => vm.Mobs != null && vm.SampleTypes != null, "the sample's choices did not load");
            vm.SelectedMob = vm.Mobs.First();
            // The type is entered in the window's Sample Type ID field.
            vm.Sample.SampleTypeID = vm.SampleTypes.Last().SampleTypeID;

            vm.AddSampleCommand.Execute();
            UiThread.PumpUntil(() => added == 1, "the sample was not added");
            var sent = JObject.Parse(api.Requests.First(r => r.PathAndQuery.Contains("addSample")).Body);
            // With an empty drench reply, the sample goes out with NotTreated set, alongside lab
            // 120, mob 11 and type 3.
            Assert.Equal(new object[] { 120, 11, 3, true }, new object[] { (int)sent["LabID"], (int)sent["MobID"], (int)sent["SampleTypeID"], (bool)sent["NotTreated"] });
            // The id assigned by the server (77) is taken into the view model's sample, and the
            // form then reports no unsaved changes.
            Assert.Equal(77, vm.Sample.SampleID);
            Assert.False(vm.HasChanges);
            Assert.Empty(vm.Shown);
        }

        [Fact]
        public void Entered_counts_give_the_total_and_are_saved_for_the_sample()
        {
            UiThread.Start();
            api.On("api/markup/SampleAvailableParticleTypes", r => "[]");
            api.On("api/sample/SampleParticleTypeMultipliers", r => "{\"IsCompleted\":true}");
            // Multipliers 50 and 25 for types 1 and 2; with counts 3 and 5 the total is 3×50 +
            // 5×25 = 275.
            api.On("api/sample/ParticleTypeMultipliersForSample", r => "[{\"ParticleTypeId\":1,\"Multipler\":50},{\"ParticleTypeId\":2,\"Multipler\":25}]");
            api.On("api/Sample/IsAvgCountRequired", r => "false");
            api.On("api/Sample/SampleParticleTypeCounts", r => "[{\"ParticleTypeID\":1,\"ParticleCount\":3},{\"ParticleTypeID\":2,\"ParticleCount\":5}]");
            api.On("api/Sample/UpdateSampleParticleTypeCounts", r => "true");

            // The view model type is reached by name through reflection and created with its
            // public parameterless constructor.
            var type = typeof(SampleViewModel).Assembly.GetType("NorvoVio.ViewModels.EnterSampleResultsViewModel");
            var vm = Activator.CreateInstance(type);
            GC.SuppressFinalize(vm);
            Func<string, object[], object> call = (name, args) => type.GetMethod(name).Invoke(vm, args);
            Func<string, object> get = name => type.GetProperty(name).GetValue(vm, null);
            // RequerySuggested is a private static Action on SampleParticleTypeCount; the test
            // swaps in a counter to see that editing a count raises it, then puts the program's
            // value back so other tests keep it.
            var requery = typeof(SampleParticleTypeCount).GetField("RequerySuggested", BindingFlags.NonPublic | BindingFlags.Static);
            var requeried = 0;
            var requeryInProgram = requery.GetValue(null);
            requery.SetValue(null, (Action)(() => requeried++));
            var shown = new List<string>();
            // ShowMessage is a private Action<string> field, replaced so "Results Saved." is
            // recorded instead of shown.
            type.GetField("ShowMessage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, (Action<string>)shown.Add);
            int closed = 0;
            type.GetEvent("CloseView").AddEventHandler(vm, (EventHandler)((s, e) => closed++));
            call("EnterSampleResults", new object[] { 77 });

            UiThread.PumpUntil(() => get("PGTotal") != null && get("PGMultiplier") != null, "the counts did not load");
            // 150 + 125, as traced above.
            Assert.Equal("275", get("PGTotal"));
            ((IList<SampleParticleTypeCountItemViewModel>)get("SampleParticleTypeCounts"))[1].ParticleCount = 7;
            requery.SetValue(null, requeryInProgram);
            Assert.Equal("325", get("PGTotal"));
            // The count change raised the requery hook exactly once before it was restored.
            Assert.Equal(1, requeried);
            Assert.True((bool)call("HasChanges", null));

            ((RalreTra.ViewModels.RelayCommand)get("SaveCommand")).Execute();
            UiThread.PumpUntil(() => shown.Count == 1, "the results were not saved");
            // Save, unlike Close answered Yes, leaves the results window open.
            Assert.Equal(0, closed);
            var save = api.Requests.First(r => r.PathAndQuery.Contains("UpdateSampleParticleTypeCounts"));
            // The save names the sample in the query and sends the completed flag as True.
            Assert.EndsWith("sampleid=77&isCompleted=True", save.PathAndQuery);
            // Counts are posted in list order, with the edited 7 and each row stamped with sample
            // 77.
            Assert.Equal(new[] { 3.0, 7.0 }, JArray.Parse(save.Body).Select(c => (double)c["ParticleCount"]));
            Assert.All(JArray.Parse(save.Body), c => Assert.Equal(77, (int)c["SampleID"]));
            Assert.Equal(new[] { "Results Saved." }, shown);
        }

        [Fact]
        public void A_samples_decision_support_is_loaded_edited_and_saved_for_it_alone()
        {
            UiThread.Start();
            api.On("api/Recommendation/SampleRecommendations", r => "[{\"RecID\":31,\"SampleID\":77}]");
            api.On("api/Recommendation/RecommendationInformation", r => "{\"ClientId\":5}");
            api.On("api/Recommendation/Recommendation/31", r => "{\"RecID\":31,\"SampleID\":77,\"Comments\":\"Drench\"}");
            // Echoes the posted body back, so the server accepts the recommendation exactly as
            // sent.
            api.On("api/Recommendation/Recommendation", r => r.Body);

            var vm = new RecommendationsModel();
            GC.SuppressFinalize(vm);
            int closed = 0;
            vm.Close += (s, e) => closed++;
            vm.LoadSampleRecommendations(77);
            vm.LoadRecommendationInformation(77);
            UiThread.PumpUntil(() => vm.Recommendation != null && vm.RecommendationInformation != null, "the decision support did not load");

            vm.SaveSingleCommand.Execute();
            // Saving with no edits only shows the no-changes message.
            Assert.Equal(new[] { "Changes not detected" }, vm.Shown);
            vm.Recommendation.Comments = "Drench \u2013 now";
            vm.SaveSingleCommand.Execute();
            UiThread.PumpUntil(() => closed == 1, "the window was not closed after the save");
            var save = api.Requests.Last(r => r.Method == "POST");
            // The save targets recommendation 31 alone, not every sample's recommendation.
            Assert.EndsWith("?id=31&forAll=False", save.PathAndQuery);
            // The en dash typed in the comment reaches the server as a plain hyphen.
            Assert.Equal("Drench - now", (string)JObject.Parse(save.Body)["Comments"]);
            // After the save the loaded copy matches the edit, so no changes remain.
            Assert.False(vm.HasChanges());
            Assert.Equal("Decision Support Saved", vm.Shown.Last());
        }

        [Fact]
        public void The_samples_of_an_individual_are_listed_for_a_name_holding_an_ampersand()
        {
            // The name must reach the server form-encoded, space as + and & as %26; any other
            // query gets an empty list and fails the assertion below.
            api.On("api/sample/BsrIndividualSamples", r => r.PathAndQuery.Contains("individualname=Ann+%26+Bob")
                ? "[{\"SampleID\":1,\"IndividualName\":\"Ann & Bob\"},{\"SampleID\":2,\"IndividualName\":\"Ann & Bob\"}]" : "[]");

            var vm = new BSRIndividualSampleListViewModel("Ann & Bob");
            ClientTests.WaitFor(() => vm.Samples != null);

            Assert.Equal(new[] { 1, 2 }, vm.Samples.Select(s => s.SampleID));
        }

        [Fact]
        public void A_read_only_sample_shows_the_individual_flag_of_the_sample_loaded_and_none_before()
        {
            api.On("api/sample/returnSamplesReadOnly", r => "{\"SampleID\":5,\"IsIndividual\":true}");

            var vm = new ReadOnlySampleViewModel();
            // Ticked before any sample is loaded, the flag has nowhere to go.
            vm.IsIndividual = true;
            // The setter ignores the value while no sample is loaded.
            Assert.False(vm.IsIndividual);

            var changed = new System.Collections.Concurrent.ConcurrentQueue<string>();
            vm.PropertyChanged += (s, e) => changed.Enqueue(e.PropertyName);
            vm.ViewSampleReadOnly(5);
            ClientTests.WaitFor(() => changed.Contains("ShowIndividual"));

            Assert.True(vm.IsIndividual);
            // Loading raises these three notifications in this order and no others.
            Assert.Equal(new[] { "SamplesReadOnly", "IsIndividual", "ShowIndividual" }, changed);
        }

        [Fact]
        public void Results_saved_before_their_counts_arrive_send_nothing_and_close_without_a_prompt()
        {
            var type = typeof(SampleViewModel).Assembly.GetType("NorvoVio.ViewModels.EnterSampleResultsViewModel");
            var vm = Activator.CreateInstance(type);
            GC.SuppressFinalize(vm);

            ((RalreTra.ViewModels.RelayCommand)type.GetProperty("SaveCommand").GetValue(vm, null)).Execute();
            // With no counts loaded, Save sends nothing.
            Assert.Empty(api.Requests);
            // What Close checks before it would ask to save (the prompt is a WPF window).
            Assert.False((bool)type.GetMethod("HasChanges").Invoke(vm, null));
            Assert.False((bool)type.GetMethod("HasError").Invoke(vm, null));
        }

        private class DrenchSmartSamplesModel : AddDrenchSmartSamplesViewModel
        {
            public readonly List<string> Shown = new List<string>();
            public DrenchSmartSamplesModel(int labId) : base(labId) { }
            protected override void ShowMessage(string message) { Shown.Add(message); }
        }

        [Fact]
        public void DrenchSmart_samples_are_not_added_with_a_collection_date_in_the_future()
        {
            // The string overload of On gives a fixed reply regardless of the request.
            api.On("api/sample/DrenchSmartDrenchesByLabId", "[]");
            api.On("api/sample/IsProductDSDayOne", "true");
            api.On("api/sample/AnimalTypeSampleCount", "10");
            var vm = new DrenchSmartSamplesModel(12);
            // Waits for all three loads: the drench list, the day-one flag and the sample count of
            // 10.
            ClientTests.WaitFor(() => vm.DrenchSmartDrenches != null && vm.ProductIsDSDayOne && vm.AnimalTypeSampleCount == 10);
            // Ticking a drench through its command adds a selection for it, which then receives a
            // sample count matching the animal type's 10.
            vm.DrenchCheckCommand.Execute(new DrenchSmartDrench { DrenchSmartDrenchID = 3, DrenchName = "Ivomec" });
            vm.Selections[0].SampleCount = 10;
            // What the Add button checks first; the button's own message names WPF's MessageBox.
            Func<bool> canAdd = () => (bool)typeof(AddDrenchSmartSamplesViewModel).GetMethod("AddCommandCanExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);

            // Today passes the date check; two days ahead fails it and records the message.
            vm.CollectionDate = DateTime.Today;
            Assert.True(canAdd());
            vm.CollectionDate = DateTime.Today.AddDays(2);
            Assert.False(canAdd());
            Assert.Equal(new[] { "Collection date cannot be in the future" }, vm.Shown);
        }
    }
}
