/*
 * Runs MicroiDetailViewModel's details and calibration commands against the device and web API
 * that MicroiRig sets up. Each test polls Message with WaitFor until the run reaches its final
 * message. It then checks that Closing raises CloseView.
 */
using System;
using System.Linq;
using System.Threading;
using ImageCaptureLibrary.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part012
{
    /// <summary>
    /// The older device setup (Micro-I details and calibration) driving IxvoTra.API.LanviZa on its
    /// stand-ins (see MicroiRig).
    /// </summary>
    [Collection("WebFactory.UrlBase")]
    public class MicroiDetailTests : MicroiRig
    {
        [Fact]
        public void Details_are_read_from_the_device_and_the_session_closed_again()
        {
            var vm = new MicroiDetailViewModel();
            vm.DetailsCommand.Execute();

            // The details run ends only after it has opened and shut down the device session, so
            // the limit is long.
            WaitFor(() => vm.Message == "MICRO-I Shutdown Complete", 90, "the details run to close the device");
            // The simulated firmware's serial number, from the device's status events.
            Assert.Equal("S!MU1A70R", vm.Status.MeldatroSerial);
            Assert.False(string.IsNullOrEmpty(vm.Status.CurrentLogPath));

            // CloseView is awaited rather than assumed, since it is raised after Closing returns.
            var closed = new ManualResetEventSlim();
            vm.CloseView += (s, e) => closed.Set();
            vm.Closing();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void Calibration_fetches_the_settings_from_the_API_and_stops_when_there_are_none()
        {
            // A literal null body means the API has no calibration settings.
            api.On("api/ICD/UeyeCalibrationSettings", "null");
            var vm = new MicroiDetailViewModel();
            vm.CalibrateCommand.Execute();

            WaitFor(() => vm.Message == "Could not load MICRO-I Calibration Settings", 90, "the settings request");
            // Single shows the command made exactly one request and did not retry or go on to
            // other calls.
            Assert.Equal("GET api/ICD/UeyeCalibrationSettings", api.Lines.Single());

            var closed = new ManualResetEventSlim();
            vm.CloseView += (s, e) => closed.Set();
            vm.Closing();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }
    }
}
