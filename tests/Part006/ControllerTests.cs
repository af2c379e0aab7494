/*
 * Drives the application controller against its file camera, which serves the JPEG files of a
 * folder one after another. The constructor writes three coloured frames to a per-test temporary
 * folder, and Dispose removes that folder. Before each test builds a controller,
 * FileCameraSettings saves a settings file that turns off the other listed drivers, and every test
 * calls CleanUpDevices in finally. One test grabs frames directly and checks the connection state,
 * the device's image slot and the wrap-round. The other two run the controller as an application
 * with its ultrasonic switch on a socat pseudo-terminal pair, then wait for the worker's greyscale
 * output in the scratch3 image.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ElbeRen;
using Xunit;
using Image = ElbeRen.Image;

namespace Enterprise.Tests.Part006
{
    /// <summary>
    /// The controller on the project's own file camera: settings point the device manager at the
    /// file camera only and the camera at a folder of images the test writes.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class ControllerTests : IDisposable
    {
        /// <summary>
        /// The name the file camera is listed and connected under; it is also the default
        /// auto-connect name.
        /// </summary>
        public const string FileCamera = "File camera";
        private readonly string directory;
        private readonly string imageDir;

        public ControllerTests()
        {
            // xUnit builds one instance per test, so each test gets its own folder, frames and
            // settings file.
            directory = Path.Combine(Path.GetTempPath(), "Part006_" + Guid.NewGuid().ToString("N"));
            imageDir = Path.Combine(directory, "images");
            Directory.CreateDirectory(imageDir);
            WriteFrames(imageDir);
        }

        public void Dispose()
        {
            // IOException is swallowed so that a file still held open cannot fail the test during
            // clean-up.
            try { Directory.Delete(directory, true); } catch (IOException) { }
        }

        /// <summary>Three 24bpp frames of different colours (a.jpg red, b.jpg green, c.jpg blue).</summary>
        public static void WriteFrames(string folder)
        {
            // Single channels at 200 keep the frame centres far apart even after JPEG, so the
            // tests compare frames with each other and not with exact values.
            Color[] colours = { Color.FromArgb(200, 0, 0), Color.FromArgb(0, 200, 0), Color.FromArgb(0, 0, 200) };
            string[] names = { "a.jpg", "b.jpg", "c.jpg" };
            for (int i = 0; i < 3; i++)
                using (Bitmap b = new Bitmap(32, 24, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(b))
                        g.Clear(colours[i]);
                    b.Save(Path.Combine(folder, names[i]), ImageFormat.Jpeg);
                }
        }

        /// <summary>
        /// Settings with only the file camera enabled (the controller always adds the uEye
        /// driver); with a name, the controller connects that camera at start.
        /// </summary>
        public static Settings FileCameraSettings(string directory, string imageDir, bool isApplication, string autoConnectName = null)
        {
            // The settings file lives inside the per-test folder, so Dispose removes it too.
            Settings settings = Settings.CreateSettings(Path.Combine(directory, "settings.xml"));
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_MESSAGES_TO_FILE, true);
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_LOG_FILE_PATH, Path.Combine(directory, "logs"));
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_IS_APPLICATION, isApplication);
            // Auto-connect is on only when a camera name is passed.
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_AUTO_CONNECT_CAMERA, autoConnectName != null);
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_DESTINATION_DATE_SUB_DIR, false);
            settings.AddSetting(Settings.GROUP_CONTROLLER, Settings.CONTROLLER_AUTO_CONNECT_CAMERA_NAME, autoConnectName ?? FileCamera);
            // Turns off six drivers, so the device list is built around the file camera.
            foreach (string key in new[] { Settings.DEVICEMANAGER_FIREWIRE_ENABLE, Settings.DEVICEMANAGER_LUMENERA_ENABLE,
                Settings.DEVICEMANAGER_CANON_ENABLE, Settings.DEVICEMANAGER_ZenriLix_ENABLE, Settings.DEVICEMANAGER_DIRECTSHOW_ENABLE,
                Settings.DEVICEMANAGER_UEYE_ENABLE })
                settings.AddSetting(Settings.GROUP_DEVICEMANAGER, key, false);
            settings.AddSetting(Settings.GROUP_DEVICE_FILE_CAMERA, Settings.DEVICE_FILE_CAMERA_SOURCE_DIR, imageDir);
            // Each test builds its controller only after this save; the controller's constructor
            // takes no settings object.
            settings.SaveSettings();
            return settings;
        }

        private static Color Centre(Bitmap b)
        {
            // For a 32 by 24 frame this is pixel (16, 12), well inside the single-colour area.
            return b.GetPixel(b.Width / 2, b.Height / 2);
        }

        [Fact]
        public void ControllerConnectsTheFileCameraAndGrabsIntoItsImageTable()
        {
            FileCameraSettings(directory, imageDir, false);
            ApplicationController.Controller controller = new ApplicationController.Controller();
            try
            {
                Assert.Contains(FileCamera, controller.GetDeviceList().ToArray());
                Assert.False(controller.isCameraConnected(FileCamera));

                // The source folder is set before the camera is connected.
                controller.setSoftCamDir(imageDir);
                controller.ConnectDevice(FileCamera);
                Assert.True(controller.isCameraConnected(FileCamera));
                Assert.Equal(FileCamera, controller.ActiveCameraName);
                Assert.Equal(5, controller.ImageTable.Count);

                // The camera's image slot, keyed by the device name; the handler counts every
                // change made to it.
                Image cameraImage = (Image)controller.DeviceImageTable[FileCamera];
                int changes = 0;
                cameraImage.imageEvent += (sender, e) => changes++;

                // If a grab without a count takes one frame, the three grabs take 1 + 1 + 2 = 4
                // frames (a, b, c, then a again), which matches the four change events and the
                // centre colour returning to the first.
                controller.GrabImage(FileCamera);
                Assert.Equal(new Size(32, 24), cameraImage.BitmapImage.Size);
                Color first = Centre(cameraImage.BitmapImage);

                // Further frames follow one after another into the same slot: the next one is
                // another file, and after all three the camera wraps round to the first again.
                controller.GrabImage(FileCamera, 1);
                Assert.NotEqual(first, Centre(cameraImage.BitmapImage));
                controller.GrabImage(FileCamera, 2);
                Assert.Equal(4, changes);
                Assert.Equal(first, Centre(cameraImage.BitmapImage));

                // Disconnecting also removes the camera's slot from the device image table.
                controller.DisconnectDevice(FileCamera);
                Assert.False(controller.isCameraConnected(FileCamera));
                Assert.False(controller.DeviceImageTable.ContainsKey(FileCamera));
            }
            finally
            {
                // Releases the devices even when an assertion fails.
                controller.CleanUpDevices();
            }
        }

        /// <summary>
        /// Runs the body on a controller started as an application on the file camera over the
        /// frames, its ultrasonic switch on one end of a socat pty pair; the body gets the
        /// controller and the other (sensor) end.
        /// </summary>
        private void WithSwitchedController(string frames, Action<ApplicationController.Controller, string> body)
        {
            // socat creates both paths as links to its pseudo-terminals; the switch opens one end
            // and the test writes to the other.
            string switchEnd = Path.Combine(directory, "switch");
            string sensorEnd = Path.Combine(directory, "sensor");
            // The ultrasonic switch reads its port settings from this file in the working directory.
            string portFile = Path.GetFullPath("serialPortForUltraSonicSwitch.xml");
            // With UseShellExecute false, socat runs directly as a child process whose handle
            // finally can use to stop it.
            Process socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + switchEnd + " pty,raw,echo=0,link=" + sensorEnd) { UseShellExecute = false });
            ApplicationController.Controller controller = null;
            try
            {
                // Waits up to 50 × 100 ms = 5 s for both links to appear; on timeout it carries on
                // without failing here.
                for (int i = 0; i < 50 && !(File.Exists(switchEnd) && File.Exists(sensorEnd)); i++)
                    Thread.Sleep(100);
                // Written before the controller is built, pointing the switch at its end at 4800
                // baud, 8 data bits, no parity and one stop bit.
                ElbeRen.IO.NorrotraSerializer.SaveToFile(portFile,
                    new ElbeRen.IO.NorrotraSerialPort(switchEnd, 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One));

                // Application mode is on here, unlike in the direct grab test.
                FileCameraSettings(directory, frames, true);
                controller = new ApplicationController.Controller();
                controller.setSoftCamDir(frames);
                controller.ConnectDevice(FileCamera);
                body(controller, sensorEnd);
            }
            finally
            {
                // Devices are cleaned up before socat is stopped, and the port file is deleted
                // last so it does not outlive the test in the working directory.
                if (controller != null)
                    controller.CleanUpDevices();
                if (!socat.HasExited)
                    socat.Kill();
                File.Delete(portFile);
            }
        }

        [Fact]
        public void TriggerOnTheSerialPortGrabsAFrameThatTheWorkerConvertsToHsl()
        {
            WithSwitchedController(imageDir, (controller, sensorEnd) =>
            {
                Assert.True(controller.isCameraConnected(FileCamera));

                // scratch3 is the slot the worker writes its greyscale result to; its event marks
                // the end of a conversion.
                Image luminance = (Image)controller.ImageTable["scratch3"];
                ManualResetEvent converted = new ManualResetEvent(false);
                luminance.imageEvent += (sender, e) => converted.Set();

                ElbeRen.IO.NorrotraSerialPort sensor = new ElbeRen.IO.NorrotraSerialPort(sensorEnd, 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
                sensor.OpenPort();
                // The single 'T' byte arrives at the switch end as the trigger for a grab.
                sensor.Write(new byte[] { (byte)'T' });
                Assert.True(converted.WaitOne(10000), "no frame was processed");
                sensor.ClosePort();

                // The grabbed frame is pure red 200: HSL lightness 100/255, written as grey.
                Bitmap grey = luminance.BitmapImage;
                Assert.Equal(new Size(32, 24), grey.Size);
                Color c = Centre(grey);
                // Red 200 with green and blue at 0 gives lightness (200 + 0) / 2 = 100; the range
                // 90 to 110 leaves room for JPEG error.
                Assert.InRange(c.R, 90, 110);
                // Equal channels show the result is grey and not the source colour.
                Assert.Equal(c.R, c.G);
                Assert.Equal(c.R, c.B);
            });
        }

        [Fact]
        public void WorkerConvertsEveryRowOfAFrameWhoseRowsArePadded()
        {
            // 33 pixels of 3 bytes give 99 bytes, padded to a stride of 100.
            string paddedDir = Path.Combine(directory, "padded");
            // This folder holds only the one padded frame, so every grab has to take it.
            Directory.CreateDirectory(paddedDir);
            using (Bitmap b = new Bitmap(33, 24, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(Color.FromArgb(200, 0, 0));
                b.Save(Path.Combine(paddedDir, "a.jpg"), ImageFormat.Jpeg);
            }
            WithSwitchedController(paddedDir, (controller, sensorEnd) =>
            {
                Image luminance = (Image)controller.ImageTable["scratch3"];
                ManualResetEvent converted = new ManualResetEvent(false);
                luminance.imageEvent += (sender, e) => converted.Set();
                // Grabbed directly and not by a serial trigger; the worker still converts the
                // frame as it would a triggered one.
                controller.GrabImage(FileCamera);
                Assert.True(converted.WaitOne(10000), "no frame was processed");

                // The last pixel of the last row is converted like the rest.
                Bitmap grey = luminance.BitmapImage;
                Assert.Equal(new Size(33, 24), grey.Size);
                // Pixel (32, 23) is the last pixel of the last row; with a stride taken as 99
                // instead of 100, row 23 would start 23 bytes early and this pixel would not come
                // out the same as the rest.
                Color c = grey.GetPixel(32, 23);
                Assert.InRange(c.R, 90, 110);
                Assert.Equal(c.R, c.G);
                Assert.Equal(c.R, c.B);
            });
        }
    }
}
