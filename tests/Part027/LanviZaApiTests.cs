/*
 * Drives the LanviZa API on a MeldatroRig and checks the events each job raises. A typical test
 * notes rig.Count, starts a job through rig.Api, and waits with rig.WaitFor for a closing event at
 * or after that count. It then checks the events since that count with AssertInOrder and reads an
 * event's payload through the rig's indexer. xunit builds a new instance, and so a new rig, for
 * each test, and disposes it afterwards. The collection keeps these tests from running in parallel
 * with others that share the same singletons. A few tests use pieces directly: the calibration
 * search range, focus stack ring measures, a camera slider and the user control on a form.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxvoTra;
using IxvoTra.UserControls;
using LanviZa;
using Xunit;
using CoreEvent = IxvoTra.MeldatroCoreEventArgs.EventTypes;
using EventTypes = LanviZa.MeldatroConstants.EventTypes;

namespace Enterprise.Tests.Part027
{
    /// <summary>
    /// IxvoTra.API.LanviZa on the stand-ins (see MeldatroRig): each job through the API, with
    /// the events it raises.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class LanviZaApiTests : IDisposable
    {
        /// <summary>
        /// Four minutes, the bound used for whole jobs: measurements, calibration, the hot pixel
        /// capture and the timed grabs.
        /// </summary>
        private const int MeasurementTimeoutMs = 240000;
        // Each job starts on a freshly started API: a job that ends early (e.g. no cassette seen)
        // leaves the core busy, as on the device.
        private readonly MeldatroRig rig = new MeldatroRig();

        /// <summary>
        /// Runs after each test, so every test gets its own rig and the next test starts on a newly
        /// built one.
        /// </summary>
        public void Dispose()
        {
            rig.Dispose();
        }

        /// <summary>Asserts the events come in this order (others may lie between them).</summary>
        internal static void AssertInOrder(List<EventTypes> anEvents, int aFrom, params EventTypes[] anExpected)
        {
            // Each expected event is searched for only after the previous match, so a repeated
            // expectation must match distinct occurrences. Example: events [A, X, B, A] from 0 and
            // expected A, B, A give matches at 0, 2 and 3; expecting A, B, A, A fails on the last
            // A.
            int position = aFrom;
            foreach (EventTypes expected in anExpected)
            {
                int found = anEvents.IndexOf(expected, position);
                // The message lists only the events from aFrom on, the part the test produced.
                Assert.True(found >= 0, expected + " missing after position " + position + " in: " + string.Join(", ", anEvents.Skip(aFrom)));
                position = found + 1;
            }
        }

        [Fact]
        public void StatusReportsTheMicroAndTheCamera()
        {
            // Taken before the call, so events left by the rig's start are not mistaken for this
            // job's.
            int from = rig.Count;
            rig.Api.Status();
            // The test treats a negative index as the event not arriving within 10 s.
            int status = rig.WaitFor(EventTypes.Status, 10000, from);
            Assert.True(status >= 0);
            AssertInOrder(rig.Events, from, EventTypes.GetMicroStatus, EventTypes.Status);
            MeldatroStatus reported = rig[status].Status;
            Assert.Equal("1850", reported.microFirmware);
            Assert.Equal("2.1", reported.pcbVersion);
            Assert.Equal("UEyeUi149xLeC", reported.cameraType);
        }

        [Fact]
        public void EjectMovesTheCassetteOut()
        {
            // Read before the eject so the assertion below can prove the stepper moved outward.
            long before = rig.Api.TheMeldatroCore.CassetteStepper.CurrentAbsoluteMicroPosition;
            int from = rig.Count;
            rig.Api.EjectCassette();
            Assert.True(rig.WaitFor(EventTypes.EjectCassetteCommandDone, 30000, from) >= 0);
            AssertInOrder(rig.Events, from, EventTypes.ManualGoCassetteEject, EventTypes.GoCassetteEject, EventTypes.EjectCassetteCommandDone);
            Assert.True(rig.Api.TheMeldatroCore.CassetteStepper.CurrentAbsoluteMicroPosition > before, "the cassette stepper did not move");
        }

        [Fact]
        public void TakeMeasurementCapturesBothWellsStacksAndEjectsTwiceInASession()
        {
            // The second measurement starts where the first left the camera and the cassette
            // stepper, with the next cassette inserted when the device asks for it.
            for (int measurement = 1; measurement <= 2; measurement++)
            {
                // Taken again for each measurement, so the second one's checks see only its own
                // events.
                int from = rig.Count;
                rig.Api.TakeMeasurement();
                int finished = rig.WaitFor(EventTypes.MeldatroCore, MeasurementTimeoutMs, from);
                Assert.True(finished >= 0, "no end of measurement " + measurement + " in: " + string.Join(", ", rig.Events.Skip(from)));
                AssertInOrder(rig.Events, from,
                    EventTypes.CassetteResetToStart, EventTypes.DetectedCassette,
                    EventTypes.GoCameraCapture, EventTypes.CaptureImageCommandDone,
                    EventTypes.GoCameraCapture, EventTypes.CaptureImageCommandDone,
                    EventTypes.GoCassetteEject, EventTypes.EjectCassetteCommandDone, EventTypes.MeldatroCore);
                // Starting one before from makes the first search begin at from. Each later search
                // starts after the previous match, so the first and second CaptureImageCommandDone
                // are taken as wells 1 and 2.
                int captured = from - 1;
                for (int well = 1; well <= 2; well++)
                {
                    captured = rig.Events.IndexOf(EventTypes.CaptureImageCommandDone, captured + 1);
                    MeldatroData data = rig[captured].Data;
                    // One image per manual focus height.
                    Assert.Equal(rig.Api.Properties.ManualFocusHeights.Count, data.Images.Count);
                    // The well was found and centred: lit in the middle of each image, with the
                    // cassette dark above and below it.
                    Assert.All(data.Images, image =>
                    {
                        System.Drawing.Bitmap bitmap = image.Image;
                        // Compares the green channel in the centre of the image with the top and
                        // bottom pixels of the same column.
                        int middle = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2).G;
                        Assert.True(middle > bitmap.GetPixel(bitmap.Width / 2, 0).G && middle > bitmap.GetPixel(bitmap.Width / 2, bitmap.Height - 1).G,
                            "measurement " + measurement + ", well " + well + ": no well in the middle of the image");
                    });
                }
                // The focus stack combines each well's images into one image, tagged with the well
                // (both stacks are in before the next measurement starts).
                List<MeldatroConstants.CassetteStates> stackedWells = new List<MeldatroConstants.CassetteStates>();
                // Each wait starts just after the previous stack event, so the same event is never
                // counted twice; the loop stops after two stacks.
                for (int stacked = from - 1; stackedWells.Count < 2; )
                {
                    stacked = rig.WaitFor(EventTypes.ImagesStacked, 60000, stacked + 1);
                    Assert.True(stacked >= 0, "measurement " + measurement + ": a well's images were not stacked");
                    MeldatroImage stack = rig[stacked].Data.FocusStackedImage;
                    Assert.NotNull(stack.Image);
                    stackedWells.Add(stack.CassetteState);
                }
                // Sorted before comparing because the two stacks may arrive in either order; two
                // stacks of the same well would fail here.
                Assert.Equal(new[] { MeldatroConstants.CassetteStates.Well1, MeldatroConstants.CassetteStates.Well2 }, stackedWells.OrderBy(w => w).ToArray());
            }
        }

        [Fact]
        public void CalibrateSystemFindsTheCameraCentreAndReportsIt()
        {
            // A search range of 100 steps keeps the sweep short, and the found camera top must lie
            // inside it.
            rig.Api.Properties.CameraUEyeCalibrationSearchHeightStart = 1500;
            rig.Api.Properties.CameraUEyeCalibrationSearchHeightEnd = 1600;
            int from = rig.Count;
            rig.Api.CalibrateSystem();
            int done = rig.WaitFor(EventTypes.CalibrateDone, MeasurementTimeoutMs, from);
            Assert.True(done >= 0, "no end of calibration in: " + string.Join(", ", rig.Events.Skip(from)));
            AssertInOrder(rig.Events, from, EventTypes.CalibrateStarted, EventTypes.CassetteResetToStart,
                EventTypes.DetectedCassette, EventTypes.EjectCassetteCommandDone, EventTypes.CalibrateDone);
            MeldatroCalibrationResult result = rig[done].CalibrationResult;
            Assert.True(result.CalibrationSuccessful, result.ToString());
            Assert.InRange(result.PositionCameraTop, 1500, 1600);
        }

        [Fact]
        public void CalibrationSearchRangeSurroundsTheSmallestMinimumEvenAtTheEndOfTheSweep()
        {
            // Areas fall to 5, rise, then fall below it to 2 at the last image.
            var sweep = new CalibrationResult();
            // Steps run 100 to 500. The smallest minimum, 2, sits at step 500, the last one, so
            // the range is the step before it (400) through 500, with no step after it to include.
            int[] areas = { 9, 5, 7, 3, 2 };
            for (int i = 0; i < areas.Length; i++)
            {
                sweep.BlobList.Add(new BlobStatsSteps(null) { Area = areas[i], Steps = 100 * (i + 1) });
            }
            Assert.Equal(new[] { 400, 500 }, sweep.GetStartEndUeye());
        }

        [Fact]
        public void FocusStackWithoutSubsamplingMeasuresTheRingsAroundTheCentre()
        {
            // A fine checker disc of radius 40 on plain grey at (300, 300): all its detail lies in
            // ring 0 of rings 50 pixels wide.
            var bitmap = new System.Drawing.Bitmap(400, 400, PixelFormat.Format24bppRgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // Inside the disc when the squared distance from (300, 300) is below 40² =
                    // 1600.
                    bool inDisc = (x - 300) * (x - 300) + (y - 300) * (y - 300) < 40 * 40;
                    // Inside the disc, 2×2 pixel blocks alternate between 110 and 240; everything
                    // outside is a flat 175.
                    int value = !inDisc ? 175 : ((x / 2) + (y / 2)) % 2 == 0 ? 110 : 240;
                    bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(value, value, value));
                }
            }
            var list = new FocusImageList { MaxBinIndex = 5 };
            list.AddFocusImage(bitmap);
            var stack = new FocusStack(false) { SubsampleFactor = 1, Images = list };

            stack.Doit(new System.Drawing.Size(100, 100), true, FocusStack.CenterSearchTypes.BlackRing, new ElbeRen.Geometry.Vector2D(300, 300), 5, 50,
                new System.Drawing.Rectangle(200, 200, 200, 200), true, false);

            float[] bins = list.Images[0].FocusMaxBins;
            // Ring 0 must outweigh the largest ring from index 2 on by a factor of 100; ring 1 is
            // left out of the comparison.
            Assert.True(bins[0] > 100 * bins.Skip(2).Max(), "ring maxima: " + string.Join(", ", bins));
        }

        [Fact]
        public void HotPixelImageIsCapturedSavedAndLoaded()
        {
            // Deleted first so the existence check proves this run wrote the file; the finally
            // removes it again.
            File.Delete("hotPixelImage.png");
            try
            {
                // RunAndWaitForCore starts the action and reports whether the core event came
                // within the bound.
                Assert.True(rig.RunAndWaitForCore(() => rig.Api.CaptureHotPixelImage(),
                    CoreEvent.FinishedMacroCommandCaptureHotPixelImage, MeasurementTimeoutMs));
                Assert.True(rig.Api.HotPixelImageExists());
                using (System.Drawing.Bitmap loaded = rig.Api.HotPixelImageLoad())
                {
                    // The saved image reloads as 8 bits per pixel, indexed.
                    Assert.Equal(PixelFormat.Format8bppIndexed, loaded.PixelFormat);
                }
            }
            finally
            {
                File.Delete("hotPixelImage.png");
            }
        }

        [Fact]
        public void AbortedHotPixelCaptureFinishesAndFreesTheApi()
        {
            // Aborted in a pause of the exposure calibration, with the camera streaming.
            rig.Api.CaptureHotPixelImage();
            // Polls for up to 600 × 100 ms = 60 s until the camera is streaming.
            for (int i = 0; i < 600 && !rig.Api.TheMeldatroCore.CameraContinousCapture; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The empty action only waits for the next StartedSleepMs, so the abort below lands
            // inside a pause.
            Assert.True(rig.RunAndWaitForCore(() => { }, CoreEvent.StartedSleepMs, 60000));
            // The aborted macro must still raise its finished event, and both flags must be reset
            // afterwards.
            Assert.True(rig.RunAndWaitForCore(() => rig.Api.AbortTakeMeasurement(), CoreEvent.FinishedMacroCommandCaptureHotPixelImage, 60000));
            Assert.False(rig.Api.TheMeldatroCore.Calibrating);
            Assert.False(rig.Api.TheMeldatroCore.CameraContinousCapture);
            // A following eject that completes shows the API accepts jobs again after the abort.
            int from = rig.Count;
            rig.Api.EjectCassette();
            Assert.True(rig.WaitFor(EventTypes.EjectCassetteCommandDone, 30000, from) >= 0);
        }

        [Fact]
        public void RangeSliderForMasterGainLeavesTheExposure()
        {
            // The exposure is read before the slider moves so the assertion can compare against
            // it.
            var camera = (DeviceLib.uEye.UEyeCameraDevice)rig.Api.TheMeldatroCore.TheMicroscopeCamera.CameraDevice;
            double exposure = camera.GetExposureParameter().Value;
            using (var control = new RangeDoubleUserControl(camera.GetMasterGainParameter(), rig.Api.TheMeldatroCore))
            {
                // Moves the single TrackBar inside the child named "Value", which drives the
                // master gain parameter.
                control.Controls.Find("Value", true)[0].Controls.OfType<TrackBar>().Single().Value = 37;
                Assert.Equal(exposure, camera.GetExposureParameter().Value);
            }
        }

        [Fact]
        public void GrabImagesAtTimesCapturesAtTheIntervalAndEjects()
        {
            int from = rig.Count;
            // Expects two captures and an eject before the core's closing event.
            rig.Api.GrabImagesAtTimes(TimeSpan.FromSeconds(1), 1, 1);
            int finished = rig.WaitFor(EventTypes.MeldatroCore, MeasurementTimeoutMs, from);
            Assert.True(finished >= 0, "no end of the timed grabs in: " + string.Join(", ", rig.Events.Skip(from)));
            AssertInOrder(rig.Events, from, EventTypes.DetectedCassette,
                EventTypes.CaptureImageCommandDone, EventTypes.CaptureImageCommandDone,
                EventTypes.GoCassetteEject, EventTypes.MeldatroCore);
        }

        [Fact]
        public void LanviZaUserControlOnAFormWorksTheApi()
        {
            using (Form form = new Form())
            {
                LanviZaUserControl panel = new LanviZaUserControl("LanviZa");
                form.Controls.Add(panel);
                // The API is set only after the panel is on the form.
                panel.TheLanviZa = rig.Api;
                form.Show();
                // Lets the shown form handle its pending messages before its controls are
                // searched.
                Application.DoEvents();
                Control[] controls = panel.Controls.Find("FlowLayoutPanel1", true);
                Button getStatus = controls[0].Controls.OfType<Button>().Single(b => b.Text == "Get Status");
                Label initialWait = controls[0].Controls.OfType<Label>().Single(l => l.Text.StartsWith("Initial wait"));
                // The label shows the rig's initial wait property in seconds.
                Assert.Equal("Initial wait: " + rig.Api.Properties.WaitTimeBeforeMeasuremntInitialSec + " sec", initialWait.Text);

                int from = rig.Count;
                // PerformClick raises Click as a real press would, so the request goes through the
                // control's own handler.
                getStatus.PerformClick();
                Assert.True(rig.WaitFor(EventTypes.Status, 10000, from) >= 0);
                AssertInOrder(rig.Events, from, EventTypes.GetMicroStatus, EventTypes.Status);
            }
        }

        [Fact]
        public void CameraMacrosDriveTheCameraHomeAndToTheTip()
        {
            MeldatroCore core = rig.Api.TheMeldatroCore;
            // A reply that never comes leaves a macro waiting for good: the test fails instead.
            Assert.True(Task.Run(() => core.MacroCommandCameraHome()).Wait(60000), "homing the camera did not end");
            Assert.Equal(MeldatroConstants.CameraDriveStates.Homed, core.TheCameraDrive.State);
            // Recorded after homing; the tip position is measured from it below.
            long home = core.CameraStepper.CurrentAbsoluteMicroPosition;
            Assert.True(Task.Run(() => core.MacroCommandCameraToTip()).Wait(60000), "driving the camera to the tip did not end");
            Assert.Equal(MeldatroConstants.CameraDriveStates.AtTip, core.TheCameraDrive.State);
            // The tip lies the EEPROM camera offset away from home.
            Assert.Equal(core.CurrentInfo.MircoEepromConfig.MicroStepsCameraOffset, Math.Abs(core.CameraStepper.CurrentAbsoluteMicroPosition - home));
        }
    }
}
