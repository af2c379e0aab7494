using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DalbeNia.Web.Models;
using MarkupWindowLibrary;
using MarkupWindowLibrary.Markup;
using MarkupWindowLibrary.Models;
using MarkupWindowLibrary.ViewModels;
using Newtonsoft.Json;
using NorvoVio.Models;
using Xunit;
using MarkupViewModel = MarkupWindowLibrary.MarkupViewModel;

namespace Enterprise.Tests.Part017
{
	// Markup of a sample: the markup window's view model loads the sample, its images, particle
	// types and marks from the lab web API (a stand-in here), the technician picks a particle type
	// and clicks marks on and off, counts per particle type follow, the sample is saved, completed,
	// referred or reported with a reason, and an audit is completed with the marked-up sample. The
	// windows (WPF) do not run here: their message boxes and dialogs are answered by the test
	// (Markup, ReasonDialog).
	[Collection("WebFactory.UrlBase")]
	public class MarkupTests : IDisposable
	{
		private const int SampleId = 77;
		private readonly LabApiStandIn api = new LabApiStandIn();
		// Set by the tests of permission rules; the signed-in staff member is put back afterwards.
		private readonly StaffInformation staff = FecpakG2DataSync.Helpers.WebFactory.Staff;

		public MarkupTests()
		{
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
			api.On("api/markup/sample", r => "{\"SampleID\":77,\"LabID\":120,\"Active\":true,\"SampleComments\":\"muddy\"}");
			api.On("api/markup/ClientCountry", r => "\"New Zealand\"");
			api.On("api/markup/sampleAnimalType", r => "{\"AnimalTypeID\":1,\"AnimalName\":\"Sheep\",\"ShowOtherParticles\":false}");
			api.On("api/markup/samplephotos", r => "[{\"PhotoID\":1,\"SampleID\":77,\"PhotoURL\":\"" + api.UrlBase + "photos/1.jpg\",\"PhotoWidth\":2048,\"PhotoHeight\":1536},"
				+ "{\"PhotoID\":2,\"SampleID\":77,\"PhotoURL\":\"" + api.UrlBase + "photos/2.jpg\",\"PhotoWidth\":2048,\"PhotoHeight\":1536}]");
			api.On("api/markup/SampleAvailableParticleTypes", r => "[{\"ParticleTypeID\":1,\"FullName\":\"Strongyle\",\"MarkSize\":20},"
				+ "{\"ParticleTypeID\":2,\"FullName\":\"Nematodirus\",\"MarkSize\":20}]");
			api.On("api/markup/SampleParticleTypePhotos", r => "[{\"ParticleTypePhotoID\":3,\"ParticleTypeID\":2,\"PhotoURL\":\"" + api.UrlBase + "examples/3.jpg\",\"Active\":true}]");
			api.On("api/markup/samplemarkup", r => "[{\"MarkupID\":5,\"SampleID\":77,\"ParticleTypeID\":1,\"X\":100,\"Y\":100,\"Active\":true},"
				+ "{\"MarkupID\":6,\"SampleID\":77,\"ParticleTypeID\":1,\"X\":300,\"Y\":300,\"Active\":true},"
				+ "{\"MarkupID\":7,\"SampleID\":77,\"ParticleTypeID\":2,\"X\":500,\"Y\":500,\"Active\":false}]");
			api.On("api/markup/ReturnTechnicianSampleMarkupDetailsBySample", r => "[]");
			api.On("api/markup/ReturnTechnicianSampleMarkupPointsBySample", r => "[]");
			// Results already sent: the first completion of an audit asks what to do with them.
			api.On("api/markup/CompleteAuditMarkup", r => JsonConvert.DeserializeObject<AuditSampleWithMarkup>(r.Body).AuditAction == AuditAction.CheckSave
				? "{\"AuditCompleteStatus\":0,\"DateResultsSent\":\"2026-03-02T00:00:00\"}" : "{\"AuditCompleteStatus\":3}");
			api.On("api/markup/complete", r => Reply(r, m => m.Sample.Date_Completed = new DateTime(2026, 3, 4)));
			// The server's copy after a save (new marks get ids), a referral and a reported issue.
			api.On("api/markup/save", r => Reply(r, m => { foreach (var n in m.Markup.Where(x => x.MarkupID == 0)) n.MarkupID = 8; }));
			api.On("api/markup/refer", r => Reply(r, m => m.Sample.Referred = true));
			api.On("api/sample/Reject", r => JsonConvert.SerializeObject(new Sample { SampleID = SampleId, LabID = 120, Active = true, Rejected = true, RejectedReason = r.Query("rejectedReason") }));
		}

		private static string Reply(LabApiStandIn.Request r, Action<SampleWithMarkup> change)
		{
			var m = JsonConvert.DeserializeObject<SampleWithMarkup>(r.Body);
			change(m);
			return JsonConvert.SerializeObject(m);
		}

		public void Dispose()
		{
			FecpakG2DataSync.Helpers.WebFactory.Staff = staff;
			api.Dispose();
		}

		/// <summary>
		/// The markup view model with the user's side answered here: messages are kept, and the
		/// refer and issue dialogs run their view model as the windows do, with Reason typed in
		/// (null: the dialog is cancelled).
		/// </summary>
		private class Markup : MarkupViewModel
		{
			public readonly List<string> Messages = new List<string>();
			public readonly List<Exception> WebErrors = new List<Exception>();
			public string Reason;
			public ReasonDialog Dialog;
			public AuditAction? Picked;
			public AuditCompleteResponse Prompted;

			public Markup(bool isReview, bool isAudit) : base(SampleId, isReview, isAudit) { }

			public Markup(CyneRex.Models.TrainingSample trainee) : base(trainee, true) { }

			protected override void ShowMessage(string message, string caption) { Messages.Add(message); }

			protected override void ShowWebError(Exception error) { WebErrors.Add(error); }

			protected override string AskReferReason()
			{
				if (Reason == null) return null;
				string referred = null;
				Dialog = new ReasonDialog(Reason);
				Dialog.SampleReferred += (s, e) => referred = e.Reason;
				Dialog.ReferCommand.Execute();
				return referred;
			}

			protected override AuditAction? PromptAuditAction(AuditCompleteResponse response)
			{
				Prompted = response;
				return Picked;
			}

			protected override Sample ShowRejectedReasonWindow()
			{
				if (Reason == null) return null;
				Dialog = new ReasonDialog(Reason);
				Dialog.RejectSingle(SampleId);
				Dialog.RejectCommand.Execute();
				// The dialog stays up until it closes on the answer, or on a failed one.
				UiThread.PumpUntil(() => Dialog.Closed || Dialog.WebErrors.Any(), "the issue got no answer");
				return Dialog.RejectedSample;
			}
		}

		private class ReasonDialog : RejectSampleViewModel
		{
			public readonly List<string> Messages = new List<string>();
			public readonly List<Exception> WebErrors = new List<Exception>();
			public bool Closed;

			public ReasonDialog(string reason)
			{
				RejectedReason = reason;
				Close += (s, e) => Closed = true;
			}

			protected override void ShowMessage(string message, string caption) { Messages.Add(message); }

			protected override void ShowWebError(Exception error) { WebErrors.Add(error); }
		}

		/// <summary>
		/// Opens the sample as an audit, or as a review (the lab's own markup works the same way
		/// but starts the inactivity countdown, and a referral there asks for the next sample).
		/// </summary>
		private static Markup Open(bool review = false)
		{
			UiThread.Start();
			var vm = new Markup(review, !review);
			// Its finalizer would close the help window (WPF), which does not load under Mono.
			GC.SuppressFinalize(vm);
			UiThread.PumpUntil(() => vm.Sample != null && vm.SamplePhotos != null && vm.ParticleTypes != null
				&& vm.ExampleParticlePhotos != null && vm.SampleMarkup.Count == 3 && vm.AnimalType != null
				&& vm.ClientCountry != null && vm.MarkupTechRecords != null && vm.MarkupTechPoints != null, "the sample did not load");
			return vm;
		}

		private static int Count(MarkupViewModel vm, string particle)
		{
			return vm.ParticleTypes.Single(p => p.FullName == particle).Count;
		}

		/// <summary>
		/// A click on the image with a particle type selected (the window's
		/// AddRemoveMarkupPointCommand, whose other branches show message boxes).
		/// </summary>
		private static void Click(MarkupViewModel vm, string particle, double x, double y)
		{
			typeof(MarkupViewModel).GetMethod("AddRemoveMarkupPoint", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(vm, new object[] { vm.ParticleTypes.Single(p => p.FullName == particle), x, y });
		}

		[Fact]
		public void Opening_a_sample_loads_its_images_and_marks_and_counts_active_marks_per_particle_type()
		{
			var vm = Open();

			Assert.Equal(120, vm.Sample.LabID);
			Assert.Equal(new[] { 1, 2 }, vm.SamplePhotos.Select(p => p.PhotoID));
			Assert.Equal(new[] { 3 }, vm.ExampleParticlePhotos.Select(p => p.ParticleTypePhotoID));
			Assert.Equal("New Zealand", vm.ClientCountry);
			Assert.Equal("Sheep", vm.AnimalType.AnimalName);
			Assert.Equal("Strongyle", vm.SelectedParticleType.FullName);
			Assert.Equal(2, Count(vm, "Strongyle"));
			Assert.Equal(0, Count(vm, "Nematodirus"));
			Assert.Equal(3, vm.FilteredMarkupPoints.Count());
			Assert.False(vm.HasChanges());
			Assert.All(api.Requests, r => Assert.Equal("77", r.Query("sampleId")));
		}

		[Fact]
		public void Clicks_add_remove_and_restore_marks_and_counts_follow()
		{
			var vm = Open();

			// Near a saved mark of the type: it is switched off (kept for the server), then on.
			Click(vm, "Strongyle", 110, 95);
			Assert.False(vm.SampleMarkup.Single(m => m.MarkupID == 5).Active);
			Assert.Equal(1, Count(vm, "Strongyle"));
			Assert.True(vm.HasChanges());
			Click(vm, "Strongyle", 110, 95);
			Assert.True(vm.SampleMarkup.Single(m => m.MarkupID == 5).Active);
			Assert.Equal(2, Count(vm, "Strongyle"));

			// Elsewhere: a new mark at whole pixels; clicking it again takes it away.
			Click(vm, "Strongyle", 640.7, 480.2);
			var added = vm.SampleMarkup.Single(m => m.MarkupID == 0);
			Assert.Equal(new int?[] { 640, 480 }, new[] { added.X, added.Y });
			Assert.Equal(SampleId, added.SampleID);
			Assert.Equal(3, Count(vm, "Strongyle"));
			Assert.True(vm.HasChanges());
			Click(vm, "Strongyle", 645, 470);
			Assert.Equal(3, vm.SampleMarkup.Count);
			Assert.Equal(2, Count(vm, "Strongyle"));

			// A mark of another type is not touched by a Strongyle click on it.
			Click(vm, "Strongyle", 500, 500);
			Assert.False(vm.SampleMarkup.Single(m => m.MarkupID == 7).Active);
			Assert.Equal(3, Count(vm, "Strongyle"));
			Click(vm, "Nematodirus", 500, 500);
			Assert.True(vm.SampleMarkup.Single(m => m.MarkupID == 7).Active);
			Assert.Equal(1, Count(vm, "Nematodirus"));

			// The eraser takes every mark near the point, whatever its type.
			vm.RemoveNearPoints(495, 505);
			Assert.Equal(0, Count(vm, "Nematodirus"));
			Assert.Equal(2, Count(vm, "Strongyle"));
			Assert.DoesNotContain(vm.SampleMarkup, m => m.X == 500 && m.ParticleTypeID == 1);
		}

		[Fact]
		public void Choosing_a_particle_type_then_clicking_the_image_marks_and_counts_that_type()
		{
			api.On("api/markup/ReturnTechnicianSampleMarkupDetailsBySample", r => "[{\"Id\":4,\"SampleId\":77,\"StaffName\":\"Ann\",\"TimeSaved\":\"2026-03-01T10:00:00\"}]");
			FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { MarkupPerm = true };
			var vm = Open();
			var click = new List<double> { 800.6, 200.2 };

			vm.SelectParticleTypeCommand.Execute(vm.ParticleTypes.Single(p => p.FullName == "Nematodirus"));
			vm.AddRemoveMarkupPointCommand.Execute(click);
			Assert.Contains(vm.SampleMarkup, m => m.MarkupID == 0 && m.ParticleTypeID == 2 && m.X == 800 && m.Y == 200 && m.Active);
			Assert.Equal(1, Count(vm, "Nematodirus"));
			Assert.Equal(2, Count(vm, "Strongyle"));

			// While a technician's mark-up is looked at, a click changes nothing until it is cleared.
			vm.SelectedMarkupTechRecord = vm.MarkupTechRecords.Single();
			vm.AddRemoveMarkupPointCommand.Execute(click);
			Assert.Equal(1, Count(vm, "Nematodirus"));
			Assert.StartsWith("Points cannot be added or removed while reviewing technician changes.", vm.Messages.Single());
			vm.ClearSelectedTechMarkupCommand.Execute();
			vm.AddRemoveMarkupPointCommand.Execute(click);
			Assert.Equal(0, Count(vm, "Nematodirus"));

			// Staff without mark-up permission only look.
			FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation();
			vm.AddRemoveMarkupPointCommand.Execute(click);
			Assert.Equal(0, Count(vm, "Nematodirus"));
		}

		[Fact]
		public void Opening_the_sample_from_its_mark_up_is_for_the_markup_controller()
		{
			var vm = Open();
			var opened = new List<int>();
			vm.OpenSample += (s, e) => opened.Add(e.Id);

			FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { MarkupPerm = true };
			vm.OpenSampleCommand.Execute();
			Assert.Empty(opened);

			FecpakG2DataSync.Helpers.WebFactory.Staff = new StaffInformation { MarkupControllerPerm = true };
			vm.OpenSampleCommand.Execute();
			Assert.Equal(new[] { SampleId }, opened);
		}

		[Fact]
		public void Completing_sends_the_marked_up_sample_and_closes_the_window_on_the_completed_copy()
		{
			var vm = Open(review: true);
			bool closed = false;
			vm.Close += (s, e) => closed = true;
			Click(vm, "Nematodirus", 800, 200);

			vm.CompleteCommand.Execute();
			// A second press while the first is on its way is turned away.
			vm.CompleteCommand.Execute();
			Assert.Equal(new[] { "Completing is progress. " + Environment.NewLine + "Please wait." }, vm.Messages);
			UiThread.PumpUntil(() => closed, "the window was not closed after completing");

			var sent = JsonConvert.DeserializeObject<SampleWithMarkup>(api.Requests.Single(r => r.Path == "api/markup/complete").Body);
			Assert.Equal(SampleId, sent.Sample.SampleID);
			Assert.False(sent.IsAudit);
			Assert.Equal(4, sent.Markup.Count());
			Assert.Contains(sent.Markup, m => m.MarkupID == 0 && m.ParticleTypeID == 2 && m.X == 800 && m.Y == 200 && m.Active);

			Assert.False(vm.IsCompleting);
			Assert.True(vm.IsComplete);
			Assert.Equal("Sample markup saved and marked complete.", vm.Messages.Last());
			Assert.False(vm.HasChanges());
		}

		[Fact]
		public void Completing_an_audit_sends_the_marked_up_sample_and_when_results_were_sent_again_with_the_action_picked()
		{
			var vm = Open();
			bool closed = false;
			vm.Close += (s, e) => closed = true;
			Click(vm, "Nematodirus", 800, 200);
			SampleMarkupManager.CurrentAuditId = 9;
			SampleMarkupManager.AuditAgentId = null;

			// No action picked: the audit stays open.
			vm.CompleteAuditCommand.Execute();
			Assert.True(vm.IsSaving);
			UiThread.PumpUntil(() => !vm.IsSaving, "the audit got no answer");
			Assert.Equal(new DateTime(2026, 3, 2), vm.Prompted.DateResultsSent);
			Assert.False(closed);

			vm.Picked = AuditAction.SaveNotify;
			vm.CompleteAuditCommand.Execute();
			UiThread.PumpUntil(() => closed, "the window was not closed after the audit");

			var sent = api.RequestsTo("api/markup/CompleteAuditMarkup").Select(r => JsonConvert.DeserializeObject<AuditSampleWithMarkup>(r.Body)).ToList();
			Assert.Equal(new List<AuditAction> { AuditAction.CheckSave, AuditAction.CheckSave, AuditAction.SaveNotify }, sent.Select(a => a.AuditAction).ToList());
			Assert.All(sent, a => Assert.Equal(9, a.AuditId));
			var audit = sent.Last().SampleWithMarkup;
			Assert.True(audit.IsAudit);
			Assert.Equal(SampleId, audit.Sample.SampleID);
			Assert.Equal(4, audit.Markup.Count());
			Assert.Contains(audit.Markup, m => m.MarkupID == 0 && m.ParticleTypeID == 2 && m.X == 800 && m.Y == 200 && m.Active);
			Assert.Contains("The sample will be put into the notify list to contact the client", vm.Messages.Single());
		}

		[Fact]
		public void The_audit_action_dialog_gives_the_action_picked_when_results_were_already_sent()
		{
			var response = new AuditCompleteResponse { AuditCompleteStatus = AuditCompleteStatus.ResultsSent };
			var picked = new[]
			{
				Pick(response, vm => vm.SaveUseExistingCommand),
				Pick(response, vm => vm.IgnoreChangesCommand),
				Pick(response, vm => vm.SaveNoNotifyCommand),
				Pick(response, vm => vm.SaveNotifyCommand)
			};
			Assert.Equal(new AuditAction?[] { AuditAction.SaveUseExisting, AuditAction.IgnoreChanges, AuditAction.SaveNoNotify, AuditAction.SaveNotify }, picked);
		}

		private static AuditAction? Pick(AuditCompleteResponse response, Func<AuditActionViewModel, RalreTra.ViewModels.RelayCommand> button)
		{
			var vm = new AuditActionViewModel(response);
			AuditAction? atClose = null;
			vm.Close += (s, e) => atClose = vm.Result;
			button(vm).Execute();
			return atClose;
		}

		[Fact]
		public void Saving_sends_the_marked_up_sample_and_takes_back_the_saved_copy()
		{
			var vm = Open();
			Click(vm, "Nematodirus", 800, 200);

			var records = vm.MarkupTechRecords;
			var points = vm.MarkupTechPoints;
			vm.SaveCommand.Execute();
			// A second press while the first save is on its way is turned away.
			vm.SaveCommand.Execute();
			Assert.Equal(new[] { "Save in progress. " + Environment.NewLine + "Please wait." }, vm.Messages);
			// The saved sample's technician mark-ups are loaded again after the answer.
			UiThread.PumpUntil(() => !vm.IsSaving && vm.MarkupTechRecords != records && vm.MarkupTechPoints != points, "the save got no answer");

			var sent = JsonConvert.DeserializeObject<SampleWithMarkup>(api.Requests.Single(r => r.Path == "api/markup/save").Body);
			Assert.Equal(SampleId, sent.Sample.SampleID);
			Assert.True(sent.IsAudit);
			Assert.Contains(sent.Markup, m => m.MarkupID == 0 && m.ParticleTypeID == 2 && m.X == 800 && m.Y == 200 && m.Active);
			Assert.Equal(4, sent.Markup.Count());

			Assert.Equal("Markup saved successfully", vm.Messages.Last());
			Assert.Contains(vm.SampleMarkup, m => m.MarkupID == 8 && m.X == 800);
			Assert.Equal(1, Count(vm, "Nematodirus"));
			Assert.False(vm.HasChanges());
		}

		[Fact]
		public void Referring_with_a_reason_sends_the_sample_with_it_and_closes_the_window()
		{
			var vm = Open(review: true);
			bool closed = false;
			vm.Close += (s, e) => closed = true;

			// The reason dialog cancelled: nothing is sent.
			vm.ReferCommand.Execute();
			Assert.DoesNotContain(api.Requests, r => r.Path == "api/markup/refer");

			vm.Reason = "Eggs unclear on image 2";
			vm.ReferCommand.Execute();
			Assert.True(vm.IsReferring);
			UiThread.PumpUntil(() => closed, "the window was not closed after the referral");

			var sent = JsonConvert.DeserializeObject<SampleWithMarkup>(api.Requests.Single(r => r.Path == "api/markup/refer").Body);
			Assert.Equal("Eggs unclear on image 2", sent.Sample.RejectedReason);
			Assert.Equal(3, sent.Markup.Count());
			Assert.True(vm.Sample.Referred);
			Assert.Equal("Sample markup saved and sample referred to manager.", vm.Messages.Single());
		}

		[Fact]
		public void Reporting_an_issue_with_a_reason_rejects_the_sample_and_closes_the_window()
		{
			var vm = Open();
			bool closed = false;
			vm.Close += (s, e) => closed = true;

			vm.Reason = "Slide cracked & smeared";
			vm.AddRejectedReasonWindowCommand.Execute();

			var sent = api.Requests.Single(r => r.Path == "api/sample/Reject");
			Assert.Equal("77", sent.Query("sampleId"));
			Assert.Equal("Slide cracked & smeared", sent.Query("rejectedReason"));
			Assert.Equal(new[] { "Sample Issue recorded." }, vm.Dialog.Messages);
			Assert.True(vm.Sample.Rejected);
			Assert.True(closed);
			// Closing then asks nothing: the rejected sample is the saved one.
			Assert.False(vm.HasChanges());
		}

		[Fact]
		public void The_refer_and_issue_dialogs_need_a_reason_and_a_trainees_issue_stays_on_the_training_sample()
		{
			var refer = new ReasonDialog("  ");
			bool referred = false;
			refer.SampleReferred += (s, e) => referred = true;
			refer.ReferCommand.Execute();
			Assert.False(referred);
			Assert.Equal(new[] { "Please enter a reason for referral" }, refer.Messages);

			var issue = new ReasonDialog("");
			issue.RejectSingle(SampleId);
			issue.RejectCommand.Execute();
			Assert.Equal(new[] { "A Sample Issue is required" }, issue.Messages);
			Assert.False(issue.Closed);

			var training = new CyneRex.Models.TrainingSample();
			var trainee = new ReasonDialog("Wrong slide") { trainingSample = training };
			trainee.RejectSingle(SampleId);
			trainee.RejectCommand.Execute();
			Assert.True(training.Rejected);
			Assert.Equal("Wrong slide", training.RejectedReason);
			Assert.True(trainee.Closed);

			Assert.Empty(api.Requests);
		}

		[Fact]
		public void A_trainees_review_scores_against_all_the_tutors_marks_however_often_it_is_saved_or_recalculated()
		{
			// The trainee marked two Strongyle eggs near the tutor's and one Nematodirus the tutor
			// did not: 2 correct less 1 wrong scores 1.
			api.On("api/markuptraining/parentsample", r => "{\"MasterID\":9,\"BatchID\":2,\"OriginalSampleID\":77}");
			api.On("api/markuptraining/batch", r => "{\"BatchID\":2,\"BatchName\":\"Autumn\"}");
			api.On("api/markuptraining/samplephotos", r => "[]");
			api.On("api/markuptraining/SampleAvailableParticleTypes", r => "[{\"ParticleTypeID\":1,\"FullName\":\"Strongyle\",\"MarkSize\":20},"
				+ "{\"ParticleTypeID\":2,\"FullName\":\"Nematodirus\",\"MarkSize\":20}]");
			api.On("api/markuptraining/traineemarkup", r => "[{\"SampleID\":77,\"ParticleTypeID\":1,\"X\":100,\"Y\":100,\"Active\":true},"
				+ "{\"SampleID\":77,\"ParticleTypeID\":1,\"X\":300,\"Y\":300,\"Active\":true},{\"SampleID\":77,\"ParticleTypeID\":2,\"X\":900,\"Y\":900,\"Active\":true}]");
			api.On("api/markuptraining/tutorsamplemarkup", r => "[{\"ParticleTypeID\":1,\"X\":110,\"Y\":105},{\"ParticleTypeID\":1,\"X\":290,\"Y\":310}]");
			var scores = new List<int>();
			Func<LabApiStandIn.Request, string> upload = r =>
			{
				lock (scores) scores.Add((int)Newtonsoft.Json.Linq.JObject.Parse(r.Body)["Sample"]["Score"]);
				return r.Body;
			};
			api.On("api/markuptraining/trainingmarkupsave", upload);
			api.On("api/markuptraining/TrainingMarkupRecalcuate", upload);
			UiThread.Start();
			var vm = new Markup(new CyneRex.Models.TrainingSample { TrainingSampleID = 31, ParentID = 9, BatchID = 2 });
			GC.SuppressFinalize(vm);
			UiThread.PumpUntil(() => vm.ShowMarkupTrainingResults && vm.SampleMarkup.Count == 3 && vm.ParticleTypes != null, "the review did not load");

			// A second click while the first save is under way is turned away. The scores are
			// worked out before each upload starts; the replies are not awaited, as their handler
			// shows a message box (WPF), which does not load under Mono.
			vm.SaveCommand.Execute();
			vm.SaveCommand.Execute();
			Assert.Equal(new[] { "Save in progress. " + Environment.NewLine + "Please wait." }, vm.Messages);
			vm.RecalculateResultCommand.Execute();
			vm.RecalculateResultCommand.Execute();
			Assert.True(SpinWait.SpinUntil(() => { lock (scores) return scores.Count == 3; }, 20000), "the scores were not uploaded");
			Assert.Equal(new[] { 1, 1, 1 }, scores);
		}

		[Fact]
		public void A_failed_save_referral_or_issue_is_shown_and_leaves_the_sample_open_for_another_try()
		{
			api.On("api/markup/save", r => (string)null);
			api.On("api/markup/refer", r => (string)null);
			api.On("api/sample/Reject", r => (string)null);
			var vm = Open();
			bool closed = false;
			vm.Close += (s, e) => closed = true;
			Click(vm, "Nematodirus", 800, 200);

			vm.SaveCommand.Execute();
			UiThread.PumpUntil(() => vm.WebErrors.Count == 1, "the failed save was not shown");
			Assert.False(vm.IsSaving);
			Assert.True(vm.HasChanges());

			vm.Reason = "Eggs unclear";
			vm.ReferCommand.Execute();
			UiThread.PumpUntil(() => vm.WebErrors.Count == 2, "the failed referral was not shown");
			Assert.False(vm.IsReferring);

			vm.AddRejectedReasonWindowCommand.Execute();
			Assert.Single(vm.Dialog.WebErrors);
			Assert.False(vm.Dialog.IsRejecting);
			Assert.False(vm.Dialog.Closed);
			Assert.False(vm.Sample.Rejected);

			Assert.Empty(vm.Messages);
			Assert.False(closed);
		}
	}
}
