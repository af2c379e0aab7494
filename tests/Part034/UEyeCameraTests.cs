/*
 * Drives the uEyeCamera class against one simulated camera, both in-process and through its test
 * console run as a child process. The console test starts that program under the test process's
 * runtime, gives it one Enter, reads all its output and checks the order of grabbed frame sizes.
 * The in-process tests each connect a camera, change one setting and check the result. The cases
 * are exposure read back at the value set, binning combined with down-sampling, a second Connect
 * refused while the only camera is held, and no image after Disconnect. Each test disconnects in
 * finally so the next one can connect again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ElbeRen;
using uEye.Defines;
using Xunit;

namespace Enterprise.Tests.Part034
{
    /// <summary>
    /// The camera class on the uEye stand-in (one simulated 3840x2748 camera). The camera and the
    /// message handler are process-wide, so these tests run one after another.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class UEyeCameraTests
    {
        [Fact]
        public void TestConsoleListsConnectsGrabsAtFullAndBinnedSizeAndDisconnects()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uEyeCamera.TestConsole.exe");
            // A fresh, empty working folder for the child, removed in finally.
            string workDir = Path.Combine(Path.GetTempPath(), "Part034_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workDir);
            // The console runs under the same runtime as the tests (mono here).
            string runtime = Process.GetCurrentProcess().MainModule.FileName;
            // The executable path is quoted so that a path with spaces reaches the runtime as one
            // argument.
            ProcessStartInfo start = new ProcessStartInfo(runtime, "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = workDir
            };
            try
            {
                using (Process console = Process.Start(start))
                {
                    // The console waits for Enter before it disconnects.
                    console.StandardInput.WriteLine();
                    // Closing input after the Enter ends the stream, so the console cannot wait
                    // for further input.
                    console.StandardInput.Close();
                    // Reading all output before WaitForExit keeps the child from stalling on a
                    // full output pipe. ReadToEnd returns only when the child closes its output.
                    string output = console.StandardOutput.ReadToEnd();
                    // Two minutes for the whole run.
                    Assert.True(console.WaitForExit(120000));
                    Assert.Equal(0, console.ExitCode);

                    Assert.Contains("Found 1 uEye cameras.", output);
                    Assert.Contains("Camera is connected and opened.", output);
                    // Captures the WxH size after each "Grabbed image: [" prefix, in the order
                    // printed.
                    string[] grabbed = Regex.Matches(output, @"Grabbed image: \[(\d+x\d+)").Cast<Match>()
                                            .Select(m => m.Groups[1].Value).ToArray();
                    // Thirty grabs are expected. Ten come at full size, then ten binned 4x (3840/4
                    // = 960, 2748/4 = 687), then ten more at full size, so the binning is expected
                    // to be undone.
                    string[] expected = Enumerable.Repeat("3840x2748", 10)
                                                  .Concat(Enumerable.Repeat("960x687", 10))
                                                  .Concat(Enumerable.Repeat("3840x2748", 10)).ToArray();
                    // Array equality checks count and order, not just presence.
                    Assert.Equal(expected, grabbed);
                    Assert.Contains("Disconnecting camera.", output);
                }
            }
            finally
            {
                // A failure to delete is ignored so it cannot replace the test's own result; the
                // folder may remain.
                try { Directory.Delete(workDir, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void ExposureLandsOnTheRequestedValueNotTheGridStepBelow()
        {
            uEyeCamera.uEyeCamera camera = new uEyeCamera.uEyeCamera();
            camera.Connect();
            try
            {
                // Each value set is expected back to six decimal places, not a lower step of the
                // exposure grid.
                Assert.True(camera.SetExposureTimeMs(10.0));
                Assert.Equal(10.0, camera.GetExposureParameter().Value, 6);
                Assert.True(camera.SetExposureTimeMs(0.35));
                Assert.Equal(0.35, camera.GetExposureParameter().Value, 6);
            }
            finally
            {
                camera.Disconnect();
            }
        }

        [Fact]
        public void DownSamplingDividesTheBinnedFrameAndDropsTheOddRow()
        {
            uEyeCamera.uEyeCamera camera = new uEyeCamera.uEyeCamera();
            camera.Connect();
            try
            {
                // The two 4x flags are combined with | into a single binning request.
                Assert.True(camera.ChangeResolutionByBinning(BinningMode.Vertical4X | BinningMode.Horizontal4X));
                // Factor 2 is expected to divide each side of the binned frame, with integer
                // division.
                camera.SetDownSampling(2);
                using (Bitmap image = camera.GrabImage())
                {
                    // 3840x2748 binned 4x is 960x687; halved by integer division 480x343.
                    Assert.Equal(new Size(480, 343), image.Size);
                }
            }
            finally
            {
                camera.Disconnect();
            }
        }

        [Fact]
        public void ConnectWhileTheOnlyCameraIsInUseOpensNoneAndSaysSo()
        {
            uEyeCamera.uEyeCamera first = new uEyeCamera.uEyeCamera();
            uEyeCamera.uEyeCamera second = new uEyeCamera.uEyeCamera();
            List<string> errors = new List<string>();
            // Keeps only _ERROR messages, locking the list so an add from the handler and the read
            // in the assert do not overlap.
            MessageEventHandler collect = (sender, e) =>
            {
                if (e.TheMessageEventType == MessageHandler.MessageEventTypes._ERROR)
                    lock (errors) errors.Add(e.TheMessage);
            };
            // The first camera connects before the handler is added, so only messages from the
            // second Connect are collected.
            first.Connect();
            MessageHandler.Instance.MessageEvents += collect;
            try
            {
                second.Connect();
                // Refusal is expected as IsConnected false plus an error message, not as an
                // exception.
                Assert.False(second.IsConnected);
                lock (errors) Assert.Contains("All uEye cameras are in use.", errors);
            }
            finally
            {
                MessageHandler.Instance.MessageEvents -= collect;
                // Unsubscribes before releasing the camera so later messages do not reach this
                // list.
                first.Disconnect();
            }
        }

        [Fact]
        public void GrabAfterDisconnectReturnsNoImage()
        {
            uEyeCamera.uEyeCamera camera = new uEyeCamera.uEyeCamera();
            camera.Connect();
            camera.Disconnect();
            // Expected to give null rather than throw once disconnected.
            Assert.Null(camera.GrabImage());
        }
    }
}
