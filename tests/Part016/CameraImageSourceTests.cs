/*
 * Starts a CameraImageSource from a settings file written for the uEye device manager and
 * registers for its camera events. It then checks that takeImage and getImage each deliver a frame
 * through the event while getImage itself returns null, that stop disconnects the camera, and that
 * the source's start message reaches the send callback. The collection keeps this test from
 * overlapping other tests that use the same singletons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using ElbeRen;
using LordaTec;
using Xunit;

namespace Enterprise.Tests.Part016
{
    [Collection("ElbeRen singletons")]
    public class CameraImageSourceTests : IDisposable
    {
        /// <summary>
        /// A fresh directory for each test; Dispose removes it and ignores an IOException if files
        /// are still held open.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "Part016cam_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(directory, true); } catch (IOException) { }
        }

        [Fact]
        public void CameraSourceHandsOutFramesOfTheAutoConnectedCamera()
        {
            // The controller connects the first camera of the uEye driver (the SDK stand-in
            // simulates one) at start.
            Directory.CreateDirectory(directory);
            // Must run before start, which connects the camera from these settings.
            Enterprise.Tests.Part006.ControllerTests.FileCameraSettings(directory, directory, false, DeviceLib.DeviceManager.DEVICE_MANAGER_UEYE);

            List<string> consoleLines = new List<string>();
            List<Size> frames = new List<Size>();
            CameraImageSource source = new CameraImageSource();
            // Locked because the source may send lines from another thread.
            source.setMessageSendCallback(line => { lock (consoleLines) consoleLines.Add(line); });
            Assert.False(source.CameraIsConnected);

            // After start the camera reports connected; stop in the finally block disconnects it
            // even when an assertion fails.
            source.start();
            try
            {
                Assert.True(source.CameraIsConnected);
                source.RegisterForCameraEvent((sender, e) =>
                {
                    Bitmap frame = e.EventData as Bitmap;
                    if (frame != null)
                        lock (frames) frames.Add(frame.Size);
                });

                source.takeImage();
                // A camera that does not hand out bitmaps itself is asked for a frame instead.
                Assert.Null(source.getImage());
                lock (frames)
                {
                    // Two frames: one from takeImage and one from the frame that getImage asked
                    // for.
                    Assert.Equal(2, frames.Count);
                    Assert.True(frames[0].Width > 0 && frames[0].Height > 0);
                }
            }
            finally
            {
                source.stop();
            }
            Assert.False(source.CameraIsConnected);
            lock (consoleLines) Assert.Contains("Imbada has started...", consoleLines);
        }
    }
}
