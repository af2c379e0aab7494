using System;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.Sync.SyncClasses;
using ImageCaptureLibrary.ViewModels;
using LanviZa.Simulator.Com;
using Xunit;

namespace Enterprise.Tests.Part012
{
    /// <summary>
    /// The capture processor (a client's offline capture and submission) driving
    /// IxvoTra.API.LanviZa on its stand-ins (see MicroiRig).
    /// </summary>
    [Collection("WebFactory.UrlBase")]
    public class CaptureProcessorTests : MicroiRig
    {
        private readonly Action<Action> wpfStep = ClientTestSubmissionViewModel.WpfStep;
        private CaptureProcessorViewModel vm;

        public CaptureProcessorTests()
        {
            // The synchronised lookups a capture reads from the local store, with the project's
            // default well-search exposure. Stand-in settings: no settle waits.
            new SyncAnimalTypeLookup().AddRecord(new AnimalTypeLookup { AnimalTypeId = 1, AnimalName = "Sheep" });
            new SyncClientIcdParameters().AddRecord(new ClientIcdParameter { Id = 1, AnimalTypeId = 1, uEyeParameters = true,
                ManualFocusHeights = "[200,250]", IlluminationValue = 100, CameraExposureValue = 9,
                UEyeWellSearchExposure = LanviZa.MeldatroProperties.GetDefault().CameraUEyeMasterExposureWellSearchValue });
            // The submission form's label placeholders and grouped breed list are WPF's.
            ClientTestSubmissionViewModel.WpfStep = step => { };
        }

        public override void Dispose()
        {
            ClientTestSubmissionViewModel.WpfStep = wpfStep;
            // A view left open (its submission form unsaved) lets go of the shared sync singleton's
            // events as its close does, so no later test's sync reaches its WPF-only handlers.
            if (vm != null && vm.CaptureVm != null)
            {
                typeof(CaptureProcessorViewModel).GetMethod("UnhookEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(vm, null);
            }
            base.Dispose();
        }

        [Fact]
        public void A_capture_keeps_each_wells_stacked_image_for_a_new_submission()
        {
            vm = new CaptureProcessorViewModel();
            vm.ContinueCommand.Execute();
            var capture = vm.CaptureVm;
            capture.StartCaptureCommand.Execute();
            // With no sample chosen the capture starts a new submission, whose form opens beside it.
            Assert.True(vm.ShowCaptureAndSubmission);
            int sampleId = vm.SubmissionVm.TestSubmission.SubmissionSampleId;
            Assert.Equal(sampleId, capture.SampleId);

            WaitFor(() => !vm.ShowCapture, 300, "the capture to finish");
            Assert.Equal(new[] { 1, 2 }, ClientSyncData.Instance.ReturnCapturedData().Where(d => d.SampleId == sampleId).Select(d => d.WellPosition).OrderBy(w => w));
            Assert.False(capture.IsCapturing);
            // The photos are done; the form stays open until the submission is saved.
            Assert.True(vm.ShowSubmissionForm);
        }

        [Fact]
        public void The_individual_picked_on_the_submission_form_is_stored_and_restored_with_it()
        {
            var mob = new MobLookup { MobName = "Hill mob" };
            ClientSyncData.Instance.AddMob(mob);
            var ewe = new IndividualLookup { IndividualName = "Ewe 7", MobId = mob.MobId };
            ClientSyncData.Instance.AddIndividual(ewe);

            var form = new ClientTestSubmissionViewModel();
            form.NewTestSubmission(1);
            form.SelectedMob = form.Mobs.Single(m => m.MobId == mob.MobId);
            form.SelectedIndividual = form.Individuals.Single(i => i.IndividualId == ewe.IndividualId);
            form.TestSubmission.DateSampleCollected = DateTime.Today;
            // Stored as the form's save stores it.
            Assert.False(ClientSyncData.Instance.AddTestSubmission(form.TestSubmission).HasErrors);

            var reloaded = new ClientTestSubmissionViewModel();
            reloaded.LoadSubmission(form.TestSubmission.SubmissionSampleId);
            Assert.Equal(ewe.IndividualId, reloaded.SelectedIndividual.IndividualId);
        }

        /// <summary>The capture processor with its close prompt answered Yes.</summary>
        private class ClosingCaptureProcessor : CaptureProcessorViewModel
        {
            protected override bool ConfirmClose(string text)
            {
                return true;
            }
        }

        [Fact]
        public void Closing_during_a_capture_stops_it_and_ejects_the_cassette_before_the_view_closes()
        {
            var vm = new ClosingCaptureProcessor();
            this.vm = vm;
            vm.ContinueCommand.Execute();
            var capture = vm.CaptureVm;
            capture.StartCaptureCommand.Execute();
            WaitFor(() => capture.Message == "Cassette Detected", 90, "the cassette to come in");

            int position = MicroControllerSimulator.Instance.Sposition;
            vm.CloseCommand.Execute();
            Assert.Same(capture, vm.CaptureVm);

            WaitFor(() => vm.CaptureVm == null, 120, "the view to close");
            Assert.False(capture.IsCapturing);
            Assert.True(MicroControllerSimulator.Instance.Sposition > position, "the cassette was not ejected");
        }
    }
}
