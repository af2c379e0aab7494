/*
 * Drives the results email, export, client copy-to address and points-to-consider view models
 * against LabApiStandIn. The constructor points WebFactory.UrlBase at it and registers the report
 * and file-name answers that every test shares, and each test adds the answers it needs with On.
 * Each subclass overrides the window hooks so that messages, progress and save-file prompts land
 * in fields the asserts read. A test starts UiThread, triggers a load and then uses PumpUntil to
 * wait for a condition on the view model before acting. Finally it inspects the view model and the
 * requests the API object recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Enterprise.Tests.Part017;
using Newtonsoft.Json.Linq;
using NorvoVio.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part029
{
    // A submission's results report, as the email and export windows drive their view models: the
    // report and its file name come from the lab web API (a stand-in on 127.0.0.1, which also takes
    // the email to send); the PDF viewer, dialogs and message boxes (WPF) are recorded instead.
    [Collection("WebFactory.UrlBase")]
    public class EmailExportTests : IDisposable
    {
        /// <summary>
        /// The report endpoint returns these bytes as ASCII text. The email attachment and the
        /// exported file are compared against the same array, so the content only has to survive
        /// the round trip.
        /// </summary>
        private static readonly byte[] Report = Encoding.ASCII.GetBytes("%PDF-1.4 results");
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own API object,
        /// and Dispose releases it.
        /// </summary>
        private readonly LabApiStandIn api = new LabApiStandIn();

        public EmailExportTests()
        {
            // UrlBase is static, so it must be set before any view model is created. The
            // WebFactory.UrlBase collection keeps other classes that set it from running at the
            // same time.
            FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
            api.On("api/email/GetPDFReport", r => Encoding.ASCII.GetString(Report));
            // The file name comes back as a JSON string, hence the inner quotes. The export
            // suggests it as the name ("Results 120"), and the email attachment key adds ".pdf" to
            // it.
            api.On("api/clientreport/generatefilename", r => "\"Results 120\"");
        }

        public void Dispose()
        {
            api.Dispose();
        }

        /// <summary>
        /// Records each message and the WebClient handed to ShowProgress, and skips the PDF viewer,
        /// so the email flow runs without opening a window.
        /// </summary>
        private class EmailModel : EmailResultsViewModel
        {
            public readonly List<string> Shown = new List<string>();
            public WebClient Progress;
            protected override void ShowMessage(string message, string caption) { Shown.Add(message); }
            protected override void ShowProgress(WebClient wc) { Progress = wc; }
            protected override void LoadPdf() { }
            protected override void UnloadPdf() { }
        }

        /// <summary>
        /// AskSaveFileName keeps the name it was offered in Suggested and returns whatever SaveTo
        /// holds as the user's choice.
        /// </summary>
        private class ExportModel : ExportResultsViewModel
        {
            public readonly List<string> Shown = new List<string>();
            public string Suggested, SaveTo;
            protected override string AskSaveFileName(string fileName, string filter) { Suggested = fileName; return SaveTo; }
            protected override void ShowMessage(string message) { Shown.Add(message); }
            protected override void LoadPdf() { }
            protected override void UnloadPdf() { }
        }

        /// <summary>
        /// The 5 given to the base constructor is the ClientID that the posted address is later
        /// expected to carry.
        /// </summary>
        private class CopyToModel : ClientCopyToEmailViewModel
        {
            public readonly List<string> Shown = new List<string>();
            public CopyToModel() : base(5) { }
            protected override void ShowMessage(string message) { Shown.Add(message); }
        }

        [Fact]
        public void Results_are_emailed_with_the_report_attached_to_the_client_and_copies()
        {
            UiThread.Start();
            // Without a representative HasRep stays false, and the PumpUntil below would time out.
            // This RepEmail is the address that SendToRep adds to CC.
            api.On("api/Lookupmaintenance/RepresentativesByLabID", r => "[{\"AgentID\":8,\"RepEmail\":\"rep@example.com\"}]");
            api.On("api/email/GetEmailAddresses", r => "{\"LabId\":120,\"ClientId\":5,\"EmailTo\":\"farm@example.com\",\"EmailCC\":[\"copy@example.com\"],\"EmailBcc\":[]}");
            api.On("api/email/SendEmail", r => "null");
            var vm = new EmailModel();
            // Stops the view model's finalizer from running after the test ends.
            GC.SuppressFinalize(vm);
            int closed = 0, ccClosed = 0;
            vm.Close += (s, e) => closed++;
            vm.CloseCCView += (s, e) => ccClosed++;

            vm.GenerateEmail(120);
            // Waits for all three answers (send enabled, reps loaded, the one CC address) because
            // acting earlier would race them.
            UiThread.PumpUntil(() => vm.IsSendEnabled && vm.HasRep && vm.CC.Count == 1, "the email did not load");
            vm.SendToRep = true;
            // The CC box takes several addresses; a wrong or repeated one keeps the box open.
            vm.CCEmail = "other@example.com; not an address\r\nrep@example.com";
            // The text is split on ";" and line breaks. The new address is appended after the
            // loaded copy and the rep, while the invalid entry and the repeated rep address each
            // add one message and are not added.
            vm.AddCCCommand.Execute();
            Assert.Equal(new[] { "copy@example.com", "rep@example.com", "other@example.com" }, vm.CC);
            Assert.Equal(new[] { "not an address is not a valid Email Address! Please enter valid Email Address.", "This Email Address rep@example.com has already been added." }, vm.Shown);
            // CloseCCView is not raised because at least one entry failed.
            Assert.Equal(0, ccClosed);

            vm.SendCommand.Execute();
            // Close is raised once the send has been answered, and only then is the recorded POST
            // read.
            UiThread.PumpUntil(() => closed == 1, "the email window was not closed after sending");
            Assert.NotNull(vm.Progress);
            // The path is recorded with a trailing slash, and Single also proves that exactly one
            // send was posted.
            var sent = JObject.Parse(api.Requests.Single(r => r.PathAndQuery == "api/email/SendEmail/").Body);
            Assert.Equal("farm@example.com", (string)sent["EmailTo"]);
            Assert.Equal(vm.CC, sent["EmailCC"].Select(a => (string)a));
            // The attachment travels in the JSON as base64, keyed by the file name plus ".pdf".
            Assert.Equal(Report, Convert.FromBase64String((string)sent["Attachments"]["Results 120.pdf"]));
            Assert.Equal("Results Successfully Sent", vm.Shown.Last());
        }

        [Fact]
        public void Results_can_be_sent_when_the_addresses_arrive_after_the_report_and_no_reps()
        {
            UiThread.Start();
            api.On("api/email/GetEmailAddresses", r => "{\"LabId\":120,\"ClientId\":5,\"EmailTo\":\"farm@example.com\",\"EmailCC\":[],\"EmailBcc\":[]}");
            var vm = new EmailModel();
            GC.SuppressFinalize(vm);
            // Setting these fields directly instead of calling GenerateEmail puts the report and
            // file name in place before the addresses are fetched.
            vm.LabId = 120;
            // The representatives have not loaded: copying them to CC and back does nothing.
            vm.SendToRep = true;
            vm.SendToRep = false;
            vm.PDFReport = Report;
            vm.Filename = "Results 120";

            // GetEmailAddress is private, so it is invoked by reflection to run the address fetch
            // last.
            typeof(EmailResultsViewModel).GetMethod("GetEmailAddress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, null);
            UiThread.PumpUntil(() => vm.ResultsEmail != null, "the addresses did not load");
            Assert.True(vm.IsSendEnabled);
            // The attachment is built from the report that was already present when the addresses
            // arrived.
            Assert.Equal(Report, vm.ResultsEmail.Attachments["Results 120.pdf"]);
        }

        [Fact]
        public void Exported_results_are_the_report_saved_where_the_user_chose_or_a_message()
        {
            UiThread.Start();
            var vm = new ExportModel();
            GC.SuppressFinalize(vm);
            vm.GeneratePDFReport(120);
            // The report and the file name come from two separate requests, so the test waits for
            // both.
            UiThread.PumpUntil(() => vm.PDFReport != null && vm.Filename != null, "the report did not load");

            // GetTempFileName creates the file, so this also shows that an existing file is
            // overwritten.
            vm.SaveTo = Path.GetTempFileName();
            try
            {
                vm.ExportCommand.Execute();
                Assert.Equal("Results 120", vm.Suggested);
                Assert.Equal(Report, File.ReadAllBytes(vm.SaveTo));
            }
            finally
            {
                File.Delete(vm.SaveTo);
            }

            // A directory cannot be written as a file, so the export fails and reports it through
            // ShowMessage instead of throwing.
            vm.SaveTo = Path.GetTempPath();
            vm.ExportCommand.Execute();
            // Shown holds only this message, which means the successful export above showed
            // nothing.
            Assert.Equal(new[] { "Cannot export to file '" + vm.SaveTo + "'" + Environment.NewLine + "Please ensure that the file is not open" }, vm.Shown);
        }

        [Fact]
        public void A_client_gets_another_results_copy_address_but_not_one_it_has()
        {
            UiThread.Start();
            api.On("api/Lookup/ClientResultsCopyToEmailsForClient", r => "[{\"Id\":1,\"ClientID\":5,\"Email\":\"vet@example.com\"}]");
            api.On("api/Lookup/SaveClientResultsCopyToEmail", r => "{\"Id\":2,\"ClientID\":5,\"Email\":\"office@example.com\"}");
            var vm = new CopyToModel();
            GC.SuppressFinalize(vm);
            UiThread.PumpUntil(() => vm.ClientCopyToEmails != null, "the addresses did not load");

            vm.AddCommand.Execute();
            vm.SelectedClientCopyToEmail.Email = "vet@example.com";
            // The address is already in the loaded list, so the save is refused with a message and
            // nothing is posted, which the Single on POST below confirms.
            vm.SaveCommand.Execute();
            Assert.Equal(new[] { "vet@example.com Email already exists." }, vm.Shown);

            vm.SelectedClientCopyToEmail.Email = "office@example.com";
            vm.SaveCommand.Execute();
            // The saved copy from the answer carries Id 2, which marks the save as applied.
            UiThread.PumpUntil(() => vm.SelectedClientCopyToEmail.Id == 2, "the address was not saved");
            var sent = JObject.Parse(api.Requests.Single(r => r.Method == "POST").Body);
            // A new entry is posted with Id 0 and the client id given to the constructor.
            Assert.Equal(new object[] { 0, 5, "office@example.com" }, new object[] { (int)sent["Id"], (int)sent["ClientID"], (string)sent["Email"] });
            Assert.False(vm.HasChanges);
            // The list now holds the loaded address plus the new one.
            Assert.Equal(2, vm.ClientCopyToEmails.Count);
        }

        [Fact]
        public void Saving_the_submissions_points_again_posts_each_ticked_point_once()
        {
            UiThread.Start();
            api.On("api/lookupmaintenance/returnpointstoconsiderinfo", r => "{\"LabId\":120,\"ClientId\":5,\"AgentId\":8}");
            api.On("api/lookupmaintenance/returnTestSubmissionPointsToConsider", r => "[{\"PointToConsiderID\":1,\"Point\":\"Kept\"}]");
            api.On("api/lookupmaintenance/returnGenericPointsToConsiderByAgent", r => "[{\"Point\":\"Drench\"}]");
            api.On("api/lookupmaintenance/returnActiveClientPointsToConsider", r => "[{\"Point\":\"Graze\"}]");
            // Echoing the body hands back the posted list, so each answer replaces
            // SubmissionPoints once.
            api.On("api/lookupmaintenance/updatePointsToConsider", r => r.Body);
            var vm = new SubmissionPointsToConsiderViewModel();
            GC.SuppressFinalize(vm);
            vm.LoadInformation(120);
            UiThread.PumpUntil(() => vm.SubmissionPoints != null && vm.GenericPoints != null && vm.ClientPoints != null, "the points did not load");
            int replaced = 0;
            // Subscribed after loading, so only replacements caused by the saves are counted.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "SubmissionPoints") replaced++; };
            vm.GenericPoints[0].UsePoint = true;
            vm.ClientPoints[0].UsePoint = true;

            // Save again before the first upload is answered, as after a failed one.
            vm.SaveCommand.Execute();
            // Both saves go out before any answer arrives. Each must post the kept point plus the
            // two ticked points exactly once, so a ticked point must not be added twice.
            vm.SaveCommand.Execute();
            UiThread.PumpUntil(() => replaced == 2, "the saved points did not come back");
            Assert.All(api.RequestsTo("api/lookupmaintenance/updatePointsToConsider"),
                r => Assert.Equal(new[] { "Kept", "Drench", "Graze" }, JArray.Parse(r.Body).Select(p => (string)p["Point"])));
        }
    }
}
