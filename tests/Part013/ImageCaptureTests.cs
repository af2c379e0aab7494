/*
 * Runs the image capture and device setup view models on the simulated MICRO-I, with
 * WebFactory.UrlBase pointed at a LabApiStandIn that gives canned answers by route. The
 * constructor turns the static Simulate flag on. Dispose turns it and SimulateICD off, clears
 * WebFactory.Staff and waits up to a minute for the simulated device to shut down, so each test
 * starts from a stopped device. Most tests run StartCaptureCommand, poll Message with WaitFor,
 * check the request lines the API recorded in order, and then shut the view model down. Two tests
 * call CaptureManager.StoreImages directly with JPEGs written to a temp folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalbeNia.Web.Models;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync;
using ImageCaptureModule.CaptureManagers;
using ImageCaptureModule.ViewModels;
using ImageCaptureModule.ViewModels.DeviceSetup;
using LanviZa.Resources.Events;
using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;
using LanviZa.Simulate;
using RalreTra.MessageBoxControl.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part013
{
    /// <summary>
    /// Image capture and device setup on the simulated MICRO-I (the program's simulate switch),
    /// with the lab web API stood in for on 127.0.0.1.
    /// </summary>
    [Collection("WebFactory.UrlBase")]
    public class ImageCaptureTests : IDisposable
    {
        /// <summary>
        /// A new API per test, so Lines and Requests hold only this test's calls; assertions read
        /// them by position, first and last.
        /// </summary>
        private readonly LabApiStandIn api = new LabApiStandIn();

        public ImageCaptureTests()
        {
            // UrlBase is static and shared by every test in the WebFactory.UrlBase collection,
            // which is why this class joins that collection and doesn't run beside its other
            // members.
            WebFactory.UrlBase = api.UrlBase;
            ImageCaptureViewModel.Simulate = true;
        }

        public void Dispose()
        {
            WebFactory.Staff = null;
            ImageCaptureViewModel.Simulate = false;
            WebFactory.SimulateICD = false;
            // A test that failed part way leaves the simulated MICRO-I running; it is stopped here
            // so that the next test starts it afresh.
            Assert.True(LanviZaSimulate.Instance.Shutdown().Wait(TimeSpan.FromSeconds(60)), "the simulated MICRO-I did not shut down");
            api.Dispose();
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds. Once the deadline passes, the assert fails
        /// and names what was awaited, plus the text from shown when it is given, such as the
        /// capture's Message.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds, string what, Func<string> shown = null)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting for " + what + (shown == null ? "" : "; the window shows: " + shown()));
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The timeout is in milliseconds, so 300000 is five minutes, which is more than the 60 s
        /// and 180 s waits below put together.
        /// </summary>
        [Fact(Timeout = 300000)]
        public async Task A_capture_on_the_simulated_MICRO_I_loads_the_settings_and_uploads_each_well_image()
        {
            WebFactory.Staff = new StaffInformation { StaffId = 5 };
            // The settings give focus heights 0, 75 and 150 and zero waits before the first shot
            // and after each move.
            api.On("api/ICD/MicroICameraParametersUsingSampleID/",
                "{\"StaffTestUEyeWellSearchExposure\":5,\"StaffTestIlluminationValue\":100,\"StaffTestCameraExposureValue\":9," +
                "\"StaffTestCameraExposureAuto\":false,\"StaffTestManualFocusHeights\":\"[0,75,150]\",\"StaffTestWaitBeforeInitialSec\":0,\"StaffTestWaitAfterMoveSec\":0}");
            api.On("api/Sample/UploadCaptureStatus/", "");
            // Every create-container call answers 77, which is why both wells' part and combine
            // requests below carry imgId=77.
            api.On("api/sample/UploadMicroIPhotoCreateContainer/", "77");
            api.On("api/sample/UploadMicroIPhotoPart", "true");
            api.On("api/sample/CombineMicroIPhotoParts", "");
            api.On("api/Sample/UploadCompleteV2/", "");

            // 42 is the sample id that each checked query line must carry.
            var window = new ImageCaptureWindowViewModel(42);
            var capture = window.ImgCapture;
            capture.StartCaptureCommand.Execute();

            // The simulated device asks for a cassette; the user answers OK.
            WaitFor(() => capture.MessageBoxViewModel.IsOpen, 60, "the insert-cassette prompt", () => capture.Message);
            capture.MessageBoxViewModel.Answer(MessageResult.Ok);
            WaitFor(() => capture.Message == "Capture Completed", 180, "the capture to be stored", () => capture.Message);

            var lines = api.Lines;
            // The settings request comes first and carries the sample id, the camera kind and the
            // serial number the simulated device reports.
            Assert.StartsWith("GET api/ICD/MicroICameraParametersUsingSampleID/?sampleid=42&isUEyeCam=True&serialNumber=S!MU1A70R", lines[0]);
            Assert.StartsWith("POST api/Sample/UploadCaptureStatus/?sampleId=42&wellPosition=1&meldatroSerial=S!MU1A70R", lines[1]);
            // One container per well (cassette 1, wells 1 and 2), its parts, then one combine each.
            foreach (int well in new[] { 1, 2 })
            {
                // Single demands exactly one container and one combine per well. Contains only
                // needs the first part (partNumber=0) with a 262144-byte (256 KiB) block size,
                // because a well may need several parts.
                Assert.Single(lines, l => l.StartsWith("GET api/sample/UploadMicroIPhotoCreateContainer/?sampleId=42&wellPosition=" + well + "&"));
                Assert.Contains(lines, l => l.StartsWith("POST api/sample/UploadMicroIPhotoPart?imgId=77&sampleId=42&wellPosition=" + well + "&blockSize=262144&partNumber=0&"));
                Assert.Single(lines, l => l.StartsWith("GET api/sample/CombineMicroIPhotoParts?imgId=77&sampleId=42&wellposition=" + well + "&numParts="));
            }
            // The first part starts with 0xFF 0xD8, which opens every JPEG stream, so the parts
            // carry the encoded image.
            var part = api.Requests.First(r => r.PathAndQuery.Contains("UploadMicroIPhotoPart"));
            Assert.Equal(0xFF, part.Bytes[0]);
            Assert.Equal(0xD8, part.Bytes[1]);
            // Completion is the very last request, sent after both wells have been combined.
            Assert.Equal("POST api/Sample/UploadCompleteV2/?sampleId=42", lines.Last());
            Assert.False(capture.IsCapturing);

            // The handler is attached before Shutdown so that a ReadyToClose raised during it is
            // not missed; the test then waits up to 30 s for it.
            var closed = new ManualResetEventSlim();
            window.ReadyToClose += (s, e) => closed.Set();
            await window.Shutdown();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact(Timeout = 300000)]
        public async Task The_simulate_switch_starts_the_capture_on_the_simulated_MICRO_I()
        {
            // Only the switch as WebFactory.AppStartup sets it for /simulate.
            ImageCaptureViewModel.Simulate = false;
            WebFactory.SimulateICD = true;
            LanviZaStatus status = null;
            // Simulate stays false here, so only SimulateICD can lead to the simulated device. The
            // settings callback records the status it is given and returns null settings, so
            // start-up ends with "Settings could not be loaded" after the device has answered.
            var capture = new ImageCaptureViewModel("44", s => { status = s; return Task.FromResult<CaptureParameters>(null); }, () => Task.CompletedTask);
            capture.StartCaptureCommand.Execute();

            WaitFor(() => capture.Message != null && capture.Message.StartsWith("Settings could not be loaded"), 60, "the start-up");
            // status was set by the callback, so the device's serial number reached the settings
            // step.
            Assert.Equal("S!MU1A70R", status.MicroControllerStatus.SerialNumber);

            var closed = new ManualResetEventSlim();
            capture.ReadyToClose += (s, e) => closed.Set();
            await capture.Shutdown();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact(Timeout = 300000)]
        public async Task A_capture_started_without_a_settings_callback_stops_and_says_so()
        {
            // As the view model locator builds it: no sample id and no callbacks.
            var capture = new ViewModelLocator().ImageCaptureViewModel;
            // With no settings callback, the start ends with the same message and nothing is
            // captured.
            capture.StartCaptureCommand.Execute();

            WaitFor(() => capture.Message != null && capture.Message.StartsWith("Settings could not be loaded"), 60, "the start-up");
            Assert.False(capture.IsCapturing);

            var closed = new ManualResetEventSlim();
            capture.ReadyToClose += (s, e) => closed.Set();
            await capture.Shutdown();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact(Timeout = 300000)]
        public async Task A_capture_whose_settings_request_fails_stops_and_says_so()
        {
            // The callback's task faults, so the message must read "Capture could not be started"
            // and include the exception's text.
            var capture = new ImageCaptureViewModel("45", s => Task.FromException<CaptureParameters>(new InvalidOperationException("The settings service is down")), () => Task.CompletedTask);
            capture.StartCaptureCommand.Execute();

            WaitFor(() => capture.Message != null && capture.Message.StartsWith("Capture could not be started"), 60, "the failed start-up", () => capture.Message);
            Assert.Contains("The settings service is down", capture.Message);
            // Neither the trigger flag nor the capturing flag may stay set after the failed start.
            Assert.False(capture.TriggeringCapture);
            Assert.False(capture.IsCapturing);

            var closed = new ManualResetEventSlim();
            capture.ReadyToClose += (s, e) => closed.Set();
            await capture.Shutdown();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact(Timeout = 300000)]
        public async Task An_afternoon_capture_is_uploaded_with_its_afternoon_capture_time()
        {
            // No settings route is registered, because StoreImages only uploads.
            WebFactory.Staff = new StaffInformation { StaffId = 5 };
            api.On("api/Sample/UploadCaptureStatus/", "");
            api.On("api/sample/UploadMicroIPhotoCreateContainer/", "77");
            api.On("api/sample/UploadMicroIPhotoPart", "true");
            api.On("api/sample/CombineMicroIPhotoParts", "");
            api.On("api/Sample/UploadCompleteV2/", "");
            string folder = Path.Combine(Path.GetTempPath(), "Part013-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var stack = new Bitmap(16, 16))
                {
                    // A blank 16x16 JPEG saved under the file name the local-store test also uses
                    // for a well's stacked image.
                    stack.Save(Path.Combine(folder, "images FocusStacked.jpg"), ImageFormat.Jpeg);
                }
                // Only the controller status is given here; the camera status is null, unlike in
                // the local-store test.
                var status = new LanviZaStatus(new MicroControllerStatus("S!MU1A70R", 1850, 25, "2.1", true, false, false, false, false, false, false, 100), null);

                Assert.True(await CaptureManager.Instance.StoreImages(42, new DateTime(2026, 3, 4, 15, 30, 0), status, new[] { new ImagePathEventArgs(folder, 1, 1) }, null));
                var container = api.Requests.Single(r => r.PathAndQuery.StartsWith("api/sample/UploadMicroIPhotoCreateContainer/"));
                // The capture time is 15:30, so the query must show the hour as 15 in 24-hour
                // form.
                Assert.Equal("2026-03-04 15:30", container.Query("captureTime"));
            }
            finally
            {
                // The temp folder is deleted even when an assert fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact(Timeout = 300000)]
        public async Task A_capture_kept_in_the_local_store_keeps_the_image_of_each_well()
        {
            WebFactory.Client = new ClientAuth { ClientID = 12 };
            string folder = Path.Combine(Path.GetTempPath(), "Part013-" + Guid.NewGuid().ToString("N"));
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The local store (application data folder) is empty for this test.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "cfg"));
            // With UseLocalStore on, each well is stored in ClientSyncData: two folders give two
            // captured rows and no request lines at all.
            CaptureManager.Instance.UseLocalStore = true;
            try
            {
                foreach (string well in new[] { "1", "2" })
                {
                    Directory.CreateDirectory(Path.Combine(folder, well));
                    using (var stack = new Bitmap(16, 16))
                    {
                        stack.Save(Path.Combine(folder, well, "images FocusStacked.jpg"), ImageFormat.Jpeg);
                    }
                }
                var status = new LanviZaStatus(new MicroControllerStatus("S!MU1A70R", 1850, 25, "2.1", true, false, false, false, false, false, false, 100),
                    new CameraStatus("4102", "UI-3280CP", "1", new DateTime(2026, 1, 5), "IDS", 1));

                Assert.True(await CaptureManager.Instance.StoreImages(42, new DateTime(2026, 3, 4, 15, 30, 0), status,
                    new[] { new ImagePathEventArgs(Path.Combine(folder, "1"), 1, 1), new ImagePathEventArgs(Path.Combine(folder, "2"), 1, 2) }, null));
                Assert.Equal(2, ClientSyncData.Instance.ReturnCapturedData().Count);
                Assert.Empty(api.Lines);
            }
            finally
            {
                // UseLocalStore, Client and XDG_CONFIG_HOME are process-wide, so they are restored
                // here even on failure; if they weren't, later tests would store locally.
                CaptureManager.Instance.UseLocalStore = false;
                WebFactory.Client = null;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void A_capture_without_settings_from_the_API_stops_and_says_so()
        {
            WebFactory.Staff = new StaffInformation { StaffId = 5 };
            // The route answers JSON null, meaning no settings, so the capture must stop before
            // any api/Sample/ request.
            api.On("api/ICD/MicroICameraParametersUsingSampleID/", "null");

            var window = new ImageCaptureWindowViewModel(43);
            window.ImgCapture.StartCaptureCommand.Execute();

            WaitFor(() => window.ImgCapture.Message != null && window.ImgCapture.Message.StartsWith("Settings could not be loaded"), 60, "the settings failure");
            Assert.False(window.ImgCapture.IsCapturing);
            Assert.DoesNotContain(api.Lines, l => l.Contains("api/Sample/"));
            // The test is synchronous, so it blocks on Shutdown for up to 60 s instead of awaiting
            // it.
            Assert.True(window.Shutdown().Wait(TimeSpan.FromSeconds(60)), "the capture window did not shut down");
        }

        [Fact]
        public void Device_setup_reads_the_MICRO_I_status_and_shuts_it_down_before_closing()
        {
            // Constructing the view model is enough to start reading the device; no command runs
            // before the wait.
            var setup = new MicroiDetailViewModel();
            WaitFor(() => setup.DeviceVm.Message == "MICRO-I connected", 60, "the device status");
            Assert.Equal("S!MU1A70R", setup.DeviceVm.Status.MicroControllerStatus.SerialNumber);

            var closed = new ManualResetEventSlim();
            setup.CloseView += (s, e) => closed.Set();
            // Closing is expected to shut the device down and then raise CloseView, which the test
            // waits for.
            setup.Closing();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void Device_setup_auto_exposure_changes_the_MICRO_I_illumination_and_reads_it_back()
        {
            var setup = new MicroiDetailViewModel();
            WaitFor(() => setup.DeviceVm.Message == "MICRO-I connected", 60, "the device status");
            // The illumination must not already be 150, so that the equality after auto exposure
            // shows a change.
            Assert.NotEqual(150, setup.DeviceVm.Status.MicroControllerStatus.IlluminationValue);

            setup.DeviceVm.AutoExposureCommand.Execute();
            WaitFor(() => setup.DeviceVm.Message.StartsWith("Auto exposure set"), 60, "the auto exposure");
            // The device starts its exposure search at illumination 150 and reports it in its status.
            Assert.Equal(150, setup.DeviceVm.Status.MicroControllerStatus.IlluminationValue);

            var closed = new ManualResetEventSlim();
            setup.CloseView += (s, e) => closed.Set();
            setup.Closing();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }
    }
}
