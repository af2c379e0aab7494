using System;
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
	// types and marks from the lab web API (a stand-in here), the technician clicks marks on and
	// off, counts per particle type follow, and an audit is completed with the marked-up sample.
	// The window itself (WPF) does not run here, nor the paths that show a message box.
	[Collection("WebFactory.UrlBase")]
	public class MarkupTests : IDisposable
	{
		private const int SampleId = 77;
		private readonly LabApiStandIn api = new LabApiStandIn();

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
			api.On("api/markup/SampleParticleTypePhotos", r => "[]");
			api.On("api/markup/samplemarkup", r => "[{\"MarkupID\":5,\"SampleID\":77,\"ParticleTypeID\":1,\"X\":100,\"Y\":100,\"Active\":true},"
				+ "{\"MarkupID\":6,\"SampleID\":77,\"ParticleTypeID\":1,\"X\":300,\"Y\":300,\"Active\":true},"
				+ "{\"MarkupID\":7,\"SampleID\":77,\"ParticleTypeID\":2,\"X\":500,\"Y\":500,\"Active\":false}]");
			api.On("api/markup/ReturnTechnicianSampleMarkupDetailsBySample", r => "[]");
			api.On("api/markup/ReturnTechnicianSampleMarkupPointsBySample", r => "[]");
			api.On("api/markup/CompleteAuditMarkup", r => "{\"AuditCompleteStatus\":1}");
		}

		public void Dispose()
		{
			api.Dispose();
		}

		/// <summary>
		/// Opens the sample as an audit (the lab's own markup and its review work the same way
		/// but start the inactivity countdown, which times out through a message box).
		/// </summary>
		private static MarkupViewModel OpenForAudit()
		{
			UiThread.Start();
			var vm = new MarkupViewModel(SampleId, false, true);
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
		/// A click on the image with a particle type selected (the window's TypeOneCommand, whose
		/// other branches show message boxes).
		/// </summary>
		private static void Click(MarkupViewModel vm, string particle, double x, double y)
		{
			typeof(MarkupViewModel).GetMethod("AddRemoveMarkupPoint", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(vm, new object[] { vm.ParticleTypes.Single(p => p.FullName == particle), x, y });
		}

		[Fact]
		public void Opening_a_sample_loads_its_images_and_marks_and_counts_active_marks_per_particle_type()
		{
			var vm = OpenForAudit();

			Assert.Equal(120, vm.Sample.LabID);
			Assert.Equal(new[] { 1, 2 }, vm.SamplePhotos.Select(p => p.PhotoID));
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
			var vm = OpenForAudit();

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
		public void Completing_an_audit_sends_the_marked_up_sample_with_the_audit_and_action()
		{
			var vm = OpenForAudit();
			Click(vm, "Nematodirus", 800, 200);
			SampleMarkupManager.CurrentAuditId = 9;

			// The reply is held: its handler tells the user through message boxes.
			SynchronizationContext.SetSynchronizationContext(new HeldCompletions());
			vm.CompleteAuditCommand.Execute();

			var until = DateTime.UtcNow.AddSeconds(20);
			LabApiStandIn.Request sent;
			while ((sent = api.Requests.FirstOrDefault(r => r.Path == "api/markup/CompleteAuditMarkup")) == null && DateTime.UtcNow < until)
				Thread.Sleep(20);
			Assert.NotNull(sent);
			Assert.Equal("POST", sent.Method);
			Assert.True(vm.IsSaving);

			var audit = JsonConvert.DeserializeObject<AuditSampleWithMarkup>(sent.Body);
			Assert.Equal(9, audit.AuditId);
			Assert.Equal(AuditAction.CheckSave, audit.AuditAction);
			Assert.True(audit.SampleWithMarkup.IsAudit);
			Assert.Equal(SampleId, audit.SampleWithMarkup.Sample.SampleID);
			Assert.Equal(4, audit.SampleWithMarkup.Markup.Count());
			Assert.Contains(audit.SampleWithMarkup.Markup, m => m.MarkupID == 0 && m.ParticleTypeID == 2 && m.X == 800 && m.Y == 200 && m.Active);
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
	}
}
