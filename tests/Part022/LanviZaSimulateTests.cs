/*
 * Drives the shared simulate instance of the API through startup and shutdown, a full two-well
 * cassette capture, an abort, camera capture with streaming and auto exposure, a capture before
 * startup, and a cancelled cassette request. Every API event is turned into a string and appended
 * to one list, so order can be asserted with plain list comparisons. Record and Events share a
 * lock, so a test reads a copy while events may still arrive. Each test starts the API with a run
 * name and its own output folder. Dispose shuts the API down unless a ShutdownComplete event was
 * already recorded, so it is not left running for the next test in the collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanviZa.Interfaces.Api;
using LanviZa.Resources.Parameters;
using LanviZa.Simulate;
using LanviZa.Simulator.Com;
using Xunit;

namespace Enterprise.Tests.Part022
{
    /// <summary>
    /// The API on the project's simulated devices (micro-controller firmware and camera).
    /// </summary>
    [Collection("LanviZa devices")]
    public class LanviZaSimulateTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, so logs and images from
        /// different tests never mix.
        /// </summary>
        private readonly string outputPath = Path.Combine(Path.GetTempPath(), "lanviza-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One instance shared by every test in the collection; the handlers added below write to
        /// this instance's list only.
        /// </summary>
        private readonly ILanviZa api = LanviZaSimulate.Instance;
        /// <summary>
        /// Entries are the event name with its state after colons, for example
        /// "CassetteMovement:1:2:True" for cassette 1, well 2, at the well.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public LanviZaSimulateTests()
        {
            // Every handler reduces its event to a string, so the ordering assertions compare
            // names and states and not event objects.
            api.MicroControllerConnected += (s, e) => Record($"MicroControllerConnected:{e.State}");
            api.CameraConnected += (s, e) => Record($"CameraConnected:{e.State}");
            api.ShutdownComplete += (s, e) => Record("ShutdownComplete");
            api.CaptureComplete += (s, e) => Record($"CaptureComplete:{e.State}");
            api.RequestInsertCassette += (s, e) => Record("RequestInsertCassette");
            api.DetectingCassette += (s, e) => Record($"DetectingCassette:{e.State}");
            api.CassetteMovement += (s, e) => Record($"CassetteMovement:{e.CassetteNumber}:{e.WellNumber}:{e.AtWell}");
            api.WaitingAtWell += (s, e) => Record($"WaitingAtWell:{e.State}");
            api.CapturingImages += (s, e) => Record($"CapturingImages:{e.State}");
            api.ImageCaptured += (s, e) => Record("ImageCaptured");
            api.WellCaptureComplete += (s, e) => Record($"WellCaptureComplete:{e.WellPosition}");
            api.CompletingStacking += (s, e) => Record($"CompletingStacking:{e.State}");
            api.AbortingCapture += (s, e) => Record($"AbortingCapture:{e.State}");
        }

        /// <summary>
        /// Locked because events can be raised while a test is reading the list.
        /// </summary>
        private void Record(string name)
        {
            lock (events)
            {
                events.Add(name);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can run LINQ over it without holding the lock.
        /// </summary>
        private List<string> Events()
        {
            lock (events)
            {
                return events.ToList();
            }
        }

        /// <summary>
        /// The three list entries match the three images expected per well (0.jpg, 75.jpg, 150.jpg)
        /// and the three ImageCaptured events per well.
        /// </summary>
        private static CaptureParameters Parameters()
        {
            // Exposure 9 at capture makes the simulated camera deliver its sample well image.
            return new CaptureParameters(5, 100, 9, 120, false, false, new List<int> { 0, 75, 150 }, true, 0, 0, 1);
        }

        /// <summary>
        /// A test that shut down itself is not shut down twice; the 60 s wait makes a hung shutdown
        /// fail the test instead of blocking the run.
        /// </summary>
        public void Dispose()
        {
            if (!Events().Contains("ShutdownComplete"))
            {
                Assert.True(api.Shutdown().Wait(TimeSpan.FromSeconds(60)), "the simulator did not shut down");
            }
        }

        [Fact(Timeout = 300000)]
        public async Task Startup_ConnectsBothSimulatedDevices_LoadStatusReportsThem_ShutdownEnds()
        {
            // The second argument names the run: log files appear as start-*.log under Logs, and
            // images under CapturedImages/<run>.
            Assert.True(await api.Startup(outputPath, "start"));
            Assert.Contains("MicroControllerConnected:True", Events());
            Assert.Contains("CameraConnected:True", Events());

            var status = await api.LoadStatus();
            Assert.Equal("S!MU1A70R", status.MicroControllerStatus.SerialNumber);
            Assert.Equal(1850, status.MicroControllerStatus.FirmwareVersion);
            Assert.True(status.MicroControllerStatus.GreenLedOn);
            Assert.Equal("S1MULAT0R", status.CameraStatus.SerialNumber);

            await api.Shutdown();
            // ShutdownComplete must be the last event, so nothing is raised after shutdown reports
            // done.
            Assert.Equal("ShutdownComplete", Events().Last());
            Assert.True(Directory.GetFiles(Path.Combine(outputPath, "Logs"), "start-*.log").Length > 0);
        }

        [Fact(Timeout = 300000)]
        public async Task StartCapture_RunsAFullCassette_WritesImagesPerWell_StacksThem_AndEjects()
        {
            Assert.True(await api.Startup(outputPath, "run"));
            // Clears the connection events raised during startup, so the expected order begins
            // with the capture's own events.
            lock (events)
            {
                events.Clear();
            }

            await api.StartCapture(Parameters());

            // Each phase is raised with False when it begins and True when it ends; per well the
            // cassette moves, waits, then captures three images.
            var expectedOrder = new List<string> { "CaptureComplete:False", "RequestInsertCassette", "DetectingCassette:False", "DetectingCassette:True" };
            foreach (int well in new[] { 1, 2 })
            {
                expectedOrder.AddRange(new[]
                {
                    $"CassetteMovement:1:{well}:False", $"CassetteMovement:1:{well}:True", "WaitingAtWell:False", "WaitingAtWell:True",
                    "CapturingImages:False", "ImageCaptured", "ImageCaptured", "ImageCaptured", "CapturingImages:True",
                });
            }
            expectedOrder.AddRange(new[] { "CompletingStacking:False", "CompletingStacking:True", "CaptureComplete:True" });
            var recorded = Events();
            // WellCaptureComplete is left out here because stacking runs beside the capture and
            // its position among the other events varies.
            Assert.Equal(expectedOrder, recorded.Where(e => !e.StartsWith("WellCaptureComplete")).ToList());
            // Stacking runs beside the capture, so each well completes before stacking is reported done.
            int stackingDone = recorded.IndexOf("CompletingStacking:True");
            // IndexOf gives -1 for a missing event, which falls below the lower bound 0, so this
            // checks both that the well completed and that it did so before stacking finished.
            Assert.InRange(recorded.IndexOf("WellCaptureComplete:1"), 0, stackingDone);
            Assert.InRange(recorded.IndexOf("WellCaptureComplete:2"), 0, stackingDone);

            foreach (int well in new[] { 1, 2 })
            {
                // Layout is outputPath/CapturedImages/<run>/<well>/<height>.jpg.
                string wellFolder = Path.Combine(outputPath, "CapturedImages", "run", well.ToString());
                foreach (int height in new[] { 0, 75, 150 })
                {
                    // Reading the bytes first closes the file at once; only the memory stream
                    // stays tied to the image.
                    using (var image = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(wellFolder, height + ".jpg")))))
                    {
                        // 480 is the width of the sample well image the simulated camera delivers.
                        Assert.Equal(480, image.Width);
                    }
                }

                // The stacked result is written into each well folder as "images
                // FocusStacked.jpg".
                using (var stacked = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(wellFolder, "images FocusStacked.jpg")))))
                {
                    Assert.True(stacked.Width > 0);
                }
            }

            // Ejected: the cassette went on to the end of its travel from where it was inserted.
            Assert.Equal(5400, MicroControllerSimulator.Instance.Sposition);
        }

        [Fact(Timeout = 300000)]
        public async Task AbortCapture_StopsARunningCapture()
        {
            Assert.True(await api.Startup(outputPath, "abort"));
            var cassetteFound = new ManualResetEventSlim();
            // Signals once the cassette has been found, so the abort lands while the capture is
            // past detection but before it completes.
            api.DetectingCassette += (s, e) => { if (e.State) cassetteFound.Set(); };

            // Not awaited, so the abort can be issued while the capture runs.
            Task capture = api.StartCapture(Parameters());
            Assert.True(cassetteFound.Wait(TimeSpan.FromSeconds(60)));
            await api.AbortCapture();
            // Awaiting the capture after the abort makes sure its final events are in the list
            // before they are read.
            await capture;

            var recorded = Events();
            Assert.Contains("AbortingCapture:False", recorded);
            // The last abort event must carry True, meaning the abort finished.
            Assert.Equal("AbortingCapture:True", recorded.Last(e => e.StartsWith("AbortingCapture")));
            Assert.DoesNotContain("CaptureComplete:True", recorded);
            Assert.DoesNotContain("CompletingStacking:True", recorded);
        }

        [Fact(Timeout = 300000)]
        public async Task CaptureImage_Streaming_AndAutoExposure_WorkOnTheSimulatedCamera()
        {
            Assert.True(await api.Startup(outputPath, "camera"));

            byte[] jpeg = await api.CaptureImage();
            using (var image = Image.FromStream(new MemoryStream(jpeg)))
            {
                Assert.Equal(480, image.Width);
                Assert.Equal(342, image.Height);
            }

            int frames = 0;
            // Frames may be counted off the test's thread, so Interlocked and Volatile keep the
            // count consistent.
            api.StreamImageCaptured += (s, e) => Interlocked.Increment(ref frames);
            await api.EnableStreaming(true);
            // Polls up to 50 × 100 ms, about 5 s, for the first streamed frame.
            for (int i = 0; i < 50 && Volatile.Read(ref frames) == 0; i++)
            {
                await Task.Delay(100);
            }
            Assert.True(Volatile.Read(ref frames) > 0);
            await api.EnableStreaming(false);
            // Stopped: within 20 s there is a quiet spell of 3 s, three frame periods, with no frame.
            int afterStop = Volatile.Read(ref frames);
            var quiet = System.Diagnostics.Stopwatch.StartNew();
            // Each new frame restarts the stopwatch; a frame arriving at 1.2 s means success needs
            // no further frame until 4.2 s, and the loop gives up after 200 rounds, about 20 s.
            for (int i = 0; i < 200 && quiet.ElapsedMilliseconds < 3000; i++)
            {
                await Task.Delay(100);
                if (Volatile.Read(ref frames) != afterStop)
                {
                    afterStop = Volatile.Read(ref frames);
                    quiet.Restart();
                }
            }
            Assert.True(quiet.ElapsedMilliseconds >= 3000);

            double exposure = await api.RunAutoExposure();
            Assert.Equal(0, exposure);
            // The exposure search starts at illumination 150.
            Assert.Equal(150, MicroControllerSimulator.Instance.illLedValue);
            // The count grew again after the quiet spell, so the exposure run raised
            // StreamImageCaptured frames of its own.
            Assert.True(Volatile.Read(ref frames) > afterStop);
        }

        [Fact(Timeout = 300000)]
        public async Task StartCapture_BeforeStartup_DoesNothing()
        {
            await api.StartCapture(Parameters());

            // Without startup no event at all is raised.
            Assert.Empty(Events());
        }

        [Fact(Timeout = 300000)]
        public async Task StartCapture_WhenTheUserCancelsTheCassetteRequest_EndsAsAnAbort()
        {
            Assert.True(await api.Startup(outputPath, "cancel"));
            // Setting Cancel on the request's CancelEventArgs is what StartCapture reads after
            // raising RequestInsertCassette.
            System.EventHandler<System.ComponentModel.CancelEventArgs> cancel = (s, e) => e.Cancel = true;
            api.RequestInsertCassette += cancel;
            try
            {
                await api.StartCapture(Parameters());
            }
            finally
            {
                // Removed in finally so the cancelling handler does not stay on the shared
                // instance for later tests.
                api.RequestInsertCassette -= cancel;
            }

            var recorded = Events();
            Assert.Contains("RequestInsertCassette", recorded);
            // No detection starts, so the capture ends right after the cancelled request.
            Assert.DoesNotContain("DetectingCassette:False", recorded);
            Assert.Equal("AbortingCapture:True", recorded.Last());
            // The cancelled run creates no folder for well 1.
            Assert.False(Directory.Exists(Path.Combine(outputPath, "CapturedImages", "cancel", "1")));
        }
    }
}
