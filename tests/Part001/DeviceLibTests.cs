/*
 * Each test gets its own temporary folder holding an images subfolder, and loads the shipped
 * settings with SourceDir rewritten to point there. The device managers and cameras then read that
 * folder through the process-wide Settings. The tests list devices through DeviceManager and drive
 * cameras through Connect, GrabImage and CameraEvent, keeping only the events whose data is a
 * Bitmap. The uEye test also changes parameters with GetParameter and SetParameter, then compares
 * the frames grabbed after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using DeviceLib;
using DeviceLib.SoftwareFileCamera;
using DeviceLib.uEye;
using ElbeRen;
using Xunit;

namespace Enterprise.Tests.Part001
{
    /// <summary>
    /// The device layer with the settings.xml shipped in 001_DeviceLib (file camera, DirectShow
    /// and uEye enabled). Settings and the message handler are process-wide, so these tests run
    /// one after another.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class DeviceLibTests : IDisposable
    {
        /// <summary>
        /// Made unique with a GUID so that no two test instances share files; Dispose removes the
        /// whole tree.
        /// </summary>
        private readonly string directory;
        private readonly string imageDir;

        public DeviceLibTests()
        {
            directory = Path.Combine(Path.GetTempPath(), "Part001_" + Guid.NewGuid().ToString("N"));
            imageDir = Path.Combine(directory, "images");
            Directory.CreateDirectory(imageDir);
            LoadShippedSettings(directory, imageDir);
        }

        public void Dispose()
        {
            // The delete is recursive, and an IOException is swallowed so that a file still in use
            // during cleanup cannot fail a test that has already passed.
            try { Directory.Delete(directory, true); } catch (IOException) { }
        }

        /// <summary>
        /// Loads 001_DeviceLib/settings.xml as a program would, with SourceDir pointed at aImageDir.
        /// </summary>
        private static void LoadShippedSettings(string aDirectory, string aImageDir)
        {
            // Walks up from the test binaries until a parent holds 001_DeviceLib/settings.xml; if
            // none does, GetDirectoryName returns null at the root and Path.Combine then throws
            // ArgumentNullException.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "001_DeviceLib", "settings.xml")))
            {
                // TrimEnd matters: GetDirectoryName("C:\a\bin\") gives "C:\a\bin" again and the
                // loop would not move, while "C:\a\bin" gives "C:\a".
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string text = File.ReadAllText(Path.Combine(dir, "001_DeviceLib", "settings.xml"));
            // An exact text match: if the attribute is written any other way, nothing is replaced
            // and SourceDir stays "images".
            text = text.Replace("key=\"SourceDir\" value=\"images\"", "key=\"SourceDir\" value=\"" + aImageDir + "\"");
            string file = Path.Combine(aDirectory, "settings.xml");
            File.WriteAllText(file, text);
            // Sets Settings' private static _settings to null by reflection before GetSettings is
            // given this test's file.
            typeof(Settings).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Settings.GetSettings(file);
        }

        /// <summary>
        /// A solid 40x30 JPEG; JPEG is lossy, so the tests check colour thresholds rather than
        /// exact values.
        /// </summary>
        private static void WriteImage(string aFile, Color aColour)
        {
            using (Bitmap b = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(aColour);
                }
                b.Save(aFile, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Averages only the green channel of every 37th pixel in each direction; a 3840x2748 frame
        /// gives 104 columns times 75 rows, or 7800 samples, and a zero-sized image divides by
        /// zero.
        /// </summary>
        private static int MeanGrey(Bitmap aImage)
        {
            long sum = 0;
            int n = 0;
            for (int y = 0; y < aImage.Height; y += 37)
            {
                for (int x = 0; x < aImage.Width; x += 37)
                {
                    sum += aImage.GetPixel(x, y).G;
                    n++;
                }
            }
            // Integer division truncates, so a mean of 20.9 gives 20.
            return (int)(sum / n);
        }

        [Fact]
        public void GetDevicesListsTheFileCameraWhichGrabsTheFolderImagesInNameOrder()
        {
            // Written out of name order: the camera must still give a, b, c and then start over.
            WriteImage(Path.Combine(imageDir, "c.jpg"), Color.FromArgb(0, 0, 220));
            // Pure red, green and blue at 220 are written as c blue, a red, b green, so only name
            // order gives red, green, blue.
            WriteImage(Path.Combine(imageDir, "a.jpg"), Color.FromArgb(220, 0, 0));
            WriteImage(Path.Combine(imageDir, "b.jpg"), Color.FromArgb(0, 220, 0));

            ArrayList devices = new DeviceManager().GetDevices();

            SoftwareFileCameraDevice fileCamera = devices.OfType<SoftwareFileCameraDevice>().Single();
            Assert.Equal(DeviceManager.DEVICE_MANAGER_SOFTWARE_FILE, fileCamera.DeviceManagerName);
            // The uEye stand-in camera is there as well; DirectShow finds no webcam.
            Assert.Single(devices.OfType<UEyeCameraDevice>());
            // Two devices in all: the file camera and the single simulated uEye camera.
            Assert.Equal(2, devices.Count);

            List<CameraDeviceEventArgs> events = new List<CameraDeviceEventArgs>();
            fileCamera.CameraEvent += (sender, e) => { if (e.EventData is Bitmap) events.Add(e); };
            fileCamera.Connect();
            Assert.True(fileCamera.IsConnected);
            fileCamera.GrabImage();
            fileCamera.GrabImage();
            // The message passed to GrabImage comes back as the EventMessage of that frame's
            // event, checked at events[2].
            fileCamera.GrabImage("third");
            fileCamera.GrabImage();

            // (20, 15) is the centre pixel of the 40x30 images.
            Color[] centres = events.Select(e => ((Bitmap)e.EventData).GetPixel(20, 15)).ToArray();
            // Thresholds of 150 and 80 leave room for JPEG shifting the 220 and 0 channel values.
            Assert.True(centres[0].R > 150 && centres[0].G < 80 && centres[0].B < 80);
            Assert.True(centres[1].G > 150 && centres[1].R < 80 && centres[1].B < 80);
            Assert.True(centres[2].B > 150 && centres[2].R < 80 && centres[2].G < 80);
            // The fourth grab starts over at a.jpg, so it is red again.
            Assert.True(centres[3].R > 150 && centres[3].G < 80);
            Assert.Equal("third", events[2].EventMessage);
            // The received bitmaps belong to the test, which disposes each one.
            foreach (CameraDeviceEventArgs e in events)
            {
                ((Bitmap)e.EventData).Dispose();
            }
        }

        [Fact]
        public void FileCameraWithAMissingFolderDoesNotConnect()
        {
            // The folder is still empty here, so the non-recursive delete succeeds.
            Directory.Delete(imageDir);
            SoftwareFileCameraDevice fileCamera = (SoftwareFileCameraDevice)new SoftwareFileCameraDeviceManager("files").GetDevices()[0];

            fileCamera.Connect();

            Assert.False(fileCamera.IsConnected);
        }

        [Fact]
        public void FileCameraWithAnEmptyFolderIsListedOnceAndGrabsNothing()
        {
            SoftwareFileCameraDeviceManager manager = new SoftwareFileCameraDeviceManager("files");
            // Listing twice must still give one device, not a duplicate.
            manager.GetDevices();
            ArrayList devices = manager.GetDevices();
            Assert.Single(devices);

            SoftwareFileCameraDevice fileCamera = (SoftwareFileCameraDevice)devices[0];
            List<CameraDeviceEventArgs> events = new List<CameraDeviceEventArgs>();
            fileCamera.CameraEvent += (sender, e) => { if (e.EventData is Bitmap) events.Add(e); };
            fileCamera.Connect();
            Assert.True(fileCamera.IsConnected);

            // Connect succeeds with no images, but a grab raises no Bitmap event.
            fileCamera.GrabImage();

            Assert.Empty(events);
        }

        [Fact]
        public void UEyeManagerOpensTheCameraAndAnExposureChangeReachesItsFrames()
        {
            // Cast turns the ArrayList into a sequence, and Single asserts that exactly one uEye
            // camera is listed.
            UEyeCameraDevice camera = (UEyeCameraDevice)new UEyeCameraDeviceManager(DeviceManager.DEVICE_MANAGER_UEYE).GetDevices().Cast<object>().Single();
            // The prefix is built from the model and the ids of the one simulated camera in
            // AttachedCameras.
            Assert.StartsWith("uEye_UI149xLE-C_1_1_", camera.DeviceName);

            List<CameraDeviceEventArgs> events = new List<CameraDeviceEventArgs>();
            camera.CameraEvent += (sender, e) => { if (e.EventData is Bitmap) events.Add(e); };
            camera.Connect();
            try
            {
                Assert.True(camera.IsConnected);
                DeviceParameter exposure = camera.GetParameter(UEyeCameraDevice.UEYE_PAR_EXPOSURE);
                Assert.Equal("us", exposure.Units);
                Assert.Equal(50, exposure.Min);

                // The same DeviceParameter object is edited and passed back, then read back fresh
                // to confirm the driver value.
                exposure.ValueInt = 2000;
                camera.SetParameter(exposure);
                Assert.Equal(2000, camera.GetParameter(UEyeCameraDevice.UEYE_PAR_EXPOSURE).ValueInt);
                camera.GrabImage("short");

                exposure.ValueInt = 8000;
                camera.SetParameter(exposure);
                camera.GrabImage("long");

                // Gain is changed only after both grabs, so it cannot affect the exposure ratio
                // below.
                DeviceParameter gain = camera.GetParameter(UEyeCameraDevice.UEYE_PAR_MASTER_GAIN);
                gain.ValueInt = 40;
                camera.SetParameter(gain);
                Assert.Equal(40, camera.GetParameter(UEyeCameraDevice.UEYE_PAR_MASTER_GAIN).ValueInt);

                Assert.Equal(new[] { "short", "long" }, events.Select(e => e.EventMessage).ToArray());
                Bitmap shortFrame = (Bitmap)events[0].EventData;
                Bitmap longFrame = (Bitmap)events[1].EventData;
                // The full sensor size, 3840x2748, the same as AttachedCameras.SensorWidth and
                // SensorHeight.
                Assert.Equal(new Size(3840, 2748), shortFrame.Size);
                // Four times the exposure gives about four times the grey level (the dark frame's
                // levels are rounded down).
                double ratio = (double)MeanGrey(longFrame) / MeanGrey(shortFrame);
                // With short and long means of 15 and 61, for example, the ratio is about 4.07,
                // inside the range.
                Assert.InRange(ratio, 3.5, 5.0);
                shortFrame.Dispose();
                longFrame.Dispose();
            }
            finally
            {
                // Runs even when an assertion fails, so the camera is disconnected in every case.
                camera.Disconnect();
            }
        }
    }
}
