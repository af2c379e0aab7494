/*
 * Exercises the ElbeRen I/O and service classes end to end: a test web server over loopback HTTP,
 * the package reader and ultrasonic switch over a pair of linked pseudo-terminals started with
 * socat, SamplePackage framing and checksums on byte lists, the XML serializer, settings
 * persistence, the message handler's session log, and the ObjectBuffer worker. Tests that touch
 * settings first write a fresh settings file into a temp directory, because the reader and the
 * message handler take their configuration from the process-wide Settings. The handler is
 * force-closed before and after use so that no session carries over into another test. Background
 * work is awaited with bounded polling loops or wait handles.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElbeRen;
using ElbeRen.IO;
using Xunit;

namespace Enterprise.Tests.Part015
{
    /// <summary>
    /// Joins the collection that runs tests touching Settings and MessageHandler one after another,
    /// since both are process-wide.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class IoAndServicesTests
    {
        /// <summary>
        /// Binds a listener to port 0 so the operating system assigns an unused loopback port,
        /// reads that port back and releases it so the server can bind it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void TestWebServerAnswersAPageRequest()
        {
            // WebRootPath points at the working directory; the request below names a path rather
            // than a file, and the page echoes the path and each query pair.
            TestWebServer server = new TestWebServer { Port = FreePort(), WebRootPath = "./", DefaultPage = "default.html" };
            server.Run();
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The name value is percent-encoded "<b>"; the asserts check that it comes
                    // back HTML-escaped, so the echoed text is not emitted as a tag.
                    string page = client.DownloadString("http://127.0.0.1:" + server.Port + "/status?camera=1&name=%3Cb%3E");
                    Assert.Contains("status<br>", page);
                    Assert.Contains("camera=1<br>", page);
                    Assert.Contains("name=&lt;b&gt;<br>", page);
                }
            }
            finally
            {
                // Stops the server even when the download or an assert fails, so its port is
                // released.
                server.Stop();
            }
        }

        /// <summary>
        /// Stall, feed and tag fields are fixed; only the bail and the cow id vary, so tests can
        /// tell packages apart by those two.
        /// </summary>
        private static SamplePackage Package(int bail, string cowId)
        {
            return new SamplePackage { BailNumber = 12, Bail = bail, FeedBail = 99, CowID = cowId, CowTag = "23456", FeedType = "1" };
        }

        [Fact]
        public void PackageReaderReadsPackagesFromTheSerialPortNamedInTheSettings()
        {
            string directory = ElbeRenState.NewTempDirectory();
            string readerEnd = Path.Combine(directory, "serial");
            string deviceEnd = Path.Combine(directory, "device");
            // socat links two raw pseudo-terminals with echo off; the reader opens the link at
            // readerEnd, and the one at deviceEnd plays the device.
            Process socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + readerEnd + " pty,raw,echo=0,link=" + deviceEnd) { UseShellExecute = false });
            try
            {
                // Waits at most 50 × 100 ms = 5 s for socat to create both links.
                for (int i = 0; i < 50 && !(File.Exists(readerEnd) && File.Exists(deviceEnd)); i++)
                    Thread.Sleep(100);

                // The settings are written before the reader is built, because the port name,
                // 19200 baud, parity, 8 data bits and one stop bit come from this file's serial
                // port logger group.
                Settings settings = ElbeRenState.NewSettings(directory);
                settings.AddSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_PORT_NAME, readerEnd);
                settings.AddSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_BAUD_RATE, 19200);
                settings.AddSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.serial_PORT_LOGGER_PARITY, "None");
                settings.AddSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_DATA_BITS, 8);
                settings.AddSetting(Settings.GROUP_SERIAL_PORT_LOGGER, Settings.SERIAL_PORT_LOGGER_STOP_BITS, "One");

                // As the program's reading mode does it.
                PackageReader reader = new PackageReader { LogFilePath = directory };
                ((NorrotraSerialPort)reader.NorrotraPort).LoadSettinsFromFile("");
                List<SamplePackage> received = new List<SamplePackage>();
                // The callback runs on the reader's thread, so the list is locked both here and in
                // the wait loop below.
                reader.registerForIOEvent((sender, e) => { lock (received) received.Add((SamplePackage)e.EventData); });
                reader.StartReading();

                NorrotraSerialPort device = new NorrotraSerialPort(deviceEnd);
                device.OpenPort();
                // The first package's checksum byte is above 0x7F, which is not ASCII.
                byte[] first = (byte[])Package(1, "ZX42").Packet2Data().ToArray(typeof(byte));
                // Index 56 of the 59-byte frame holds the checksum; asserting that it is at least
                // 0x80 makes sure the reader is tested with a non-ASCII byte.
                Assert.True(first[56] >= 0x80);
                device.Write(first);
                // The 400 ms pause puts the two packages on the line as two separate writes rather
                // than one run of 118 bytes.
                Thread.Sleep(400);
                device.Write((byte[])Package(2, "1002").Packet2Data().ToArray(typeof(byte)));
                // Polls for up to 50 × 100 ms = 5 s until both packages have been raised, then
                // stops the reader before asserting.
                for (int i = 0; i < 50; i++)
                {
                    lock (received) if (received.Count >= 2) break;
                    Thread.Sleep(100);
                }
                reader.StopReading();
                device.ClosePort();

                // Cow ids come back right-aligned in six characters, so "ZX42" reads as "  ZX42".
                Assert.Equal(new[] { "  ZX42", "  1002" }, received.Select(p => p.CowID).ToArray());
                Assert.Equal(new[] { 1, 2 }, received.Select(p => p.Bail).ToArray());
                // The raw bytes are logged too.
                string binaryLog = Directory.GetFiles(directory, "*_binaryLog.bin").Single();
                // Two packages of 59 bytes each give a binary log of 2 × 59 = 118 bytes.
                Assert.Equal(2 * 59, new FileInfo(binaryLog).Length);
                // Each line of the hex log starts with the time it was logged.
                string[] hexLines = File.ReadAllLines(Directory.GetFiles(directory, "*_hexLog.txt").Single());
                Assert.NotEmpty(hexLines);
                // Each line starts with a timestamp shaped like yyyy-MM-dd HH:mm:ss.fff, followed
                // by a ±hh:mm offset, a space and an opening parenthesis.
                Assert.All(hexLines, line => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}[+-]\d\d:\d\d \(", line));
            }
            finally
            {
                // Kills socat whether or not the test passed.
                if (!socat.HasExited)
                    socat.Kill();
            }
        }

        [Fact]
        public void UltraSonicSwitchRaisesItsEventForATriggerFollowedByOtherBytes()
        {
            string directory = ElbeRenState.NewTempDirectory();
            string switchEnd = Path.Combine(directory, "switch");
            string sensorEnd = Path.Combine(directory, "sensor");
            // The switch reads its port settings from this file in the working directory.
            string portFile = Path.GetFullPath("serialPortForUltraSonicSwitch.xml");
            Process socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + switchEnd + " pty,raw,echo=0,link=" + sensorEnd) { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 50 && !(File.Exists(switchEnd) && File.Exists(sensorEnd)); i++)
                    Thread.Sleep(100);
                // Writes 4800 baud, no parity, 8 data bits and one stop bit for the switch end
                // into the file the switch loads when it starts.
                NorrotraSerializer.SaveToFile(portFile,
                    new NorrotraSerialPort(switchEnd, 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One));

                UltraSonicSwitch ultraSonicSwitch = new UltraSonicSwitch();
                ManualResetEvent triggered = new ManualResetEvent(false);
                ultraSonicSwitch.registerForSensorEvent((sender, e) => triggered.Set());
                ultraSonicSwitch.StartMeassureing();
                NorrotraSerialPort sensor = new NorrotraSerialPort(sensorEnd, 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
                sensor.OpenPort();
                // A 'T' followed by CR and LF: the trigger plus trailing bytes, which must not
                // stop the event from firing.
                sensor.Write(new byte[] { (byte)'T', (byte)'\r', (byte)'\n' });
                // Waits up to 3 s for the event; the result is asserted only after the sensor port
                // and the switch are shut down, so both are closed even when the assert fails.
                bool raised = triggered.WaitOne(3000);
                sensor.ClosePort();
                ultraSonicSwitch.StopMeassureing();
                Assert.True(raised);
            }
            finally
            {
                if (!socat.HasExited)
                    socat.Kill();
                // The port file sits in the shared working directory, so it is removed to keep
                // other tests from picking it up.
                File.Delete(portFile);
            }
        }

        [Fact]
        public void SamplePackageFindsAFrameThatFollowsStraightOn()
        {
            // A stray byte 7 comes before two back-to-back frames; FullPackageReceived must skip
            // it and parse the first frame.
            ArrayList data = new ArrayList();
            data.Add((byte)7);
            data.AddRange(Package(1, "1001").Packet2Data());
            data.AddRange(Package(2, "1002").Packet2Data());

            SamplePackage first = new SamplePackage();
            Assert.True(first.FullPackageReceived(data));
            Assert.False(first.BadCheckSum);
            Assert.Equal("  1001", first.CowID);

            SamplePackage second = new SamplePackage();
            // The bytes after the first frame are handed to a new package, which must find the
            // second frame starting right at their head.
            Assert.True(second.FullPackageReceived(new ArrayList(first.getLeftOverData())));
            Assert.False(second.BadCheckSum);
            Assert.Equal("  1002", second.CowID);
            Assert.Equal(2, second.Bail);
        }

        [Fact]
        public void SamplePackageMarksABadCheckSum()
        {
            ArrayList data = Package(1, "1001").Packet2Data();
            // Overwriting byte 30 with '9' leaves a frame that still parses, but its checksum no
            // longer agrees, so the package is flagged.
            data[30] = (byte)'9';
            SamplePackage package = new SamplePackage();
            Assert.True(package.FullPackageReceived(data));
            Assert.True(package.BadCheckSum);
        }

        [Fact]
        public void SamplePackageWithoutAFeedTypeIsWrittenAndReadBack()
        {
            // As the write test builds it: every field but the feed type.
            ArrayList data = new SamplePackage { BailNumber = 12, Bail = 24, FeedBail = 99, CowID = "1234", CowTag = "23456" }.Packet2Data();

            // A package without a feed type still serializes to the full 59-byte frame and parses
            // back with a good checksum.
            Assert.Equal(59, data.Count);
            SamplePackage package = new SamplePackage();
            Assert.True(package.FullPackageReceived(data));
            Assert.False(package.BadCheckSum);
            Assert.Equal("  1234", package.CowID);
            Assert.Equal(24, package.Bail);
        }

        [Fact]
        public void SamplePackageReadsBackTheStallNumberItWrites()
        {
            SamplePackage package = new SamplePackage();
            Assert.True(package.FullPackageReceived(Package(1, "1001").Packet2Data()));
            // Package sets BailNumber to 12, and that value must survive the write and the read.
            Assert.Equal(12, package.BailNumber);
        }

        /// <summary>
        /// A plain type with public settable properties, one of them an array, used only for the
        /// serializer round trip.
        /// </summary>
        public class Camera
        {
            public string Name { get; set; }
            public int Exposure { get; set; }
            public double[] Gains { get; set; }
        }

        [Fact]
        public void NorrotraSerializerRoundTripsAnObject()
        {
            string directory = ElbeRenState.NewTempDirectory();
            string file = Path.Combine(directory, "camera");
            Camera camera = new Camera { Name = "left", Exposure = 40, Gains = new[] { 1.5, 2.0 } };

            NorrotraSerializer.SaveToXml(file, camera);
            // LoadFromXml returns object, so the caller casts to the type it passed.
            Camera loaded = (Camera)NorrotraSerializer.LoadFromXml(file, typeof(Camera));
            Assert.Equal("left", loaded.Name);
            Assert.Equal(40, loaded.Exposure);
            Assert.Equal(new[] { 1.5, 2.0 }, loaded.Gains);

            // A missing file is written from the defaults first.
            Camera defaults = (Camera)NorrotraSerializer.LoadFromXmlIfExists(Path.Combine(directory, "other"), new Camera { Name = "default" });
            // With the file absent, LoadFromXmlIfExists hands back the values of the defaults
            // object.
            Assert.Equal("default", defaults.Name);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            string directory = ElbeRenState.NewTempDirectory();
            string file = Path.Combine(directory, "settings.xml");
            Settings settings = Settings.CreateSettings(file);
            settings.AddSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_UEYE_ENABLE, true);
            settings.AddSetting(Settings.GROUP_DEVICE_LUMENERA, Settings.DEVICE_LUMENERA_FRAMERATE, 12);
            settings.AddSetting(Settings.GROUP_DEVICE_LUMENERA, Settings.DEVICE_LUMENERA_CAMERAIP, "camera-host");
            settings.SaveSettings();

            // Clears the cached static instance so GetSettings has to read the file instead of
            // returning the object that was just saved.
            ElbeRenState.ForgetSettings();
            Settings loaded = Settings.GetSettings(file);
            // Values come back typed as they were stored, a bool and an int, not as strings.
            Assert.Equal(true, loaded.GetSetting(Settings.GROUP_DEVICEMANAGER, Settings.DEVICEMANAGER_UEYE_ENABLE));
            Assert.Equal(12, loaded.GetSetting(Settings.GROUP_DEVICE_LUMENERA, Settings.DEVICE_LUMENERA_FRAMERATE));
            SettingsEntry entry = new SettingsEntry();
            // The overload that takes an entry reports presence through its return value and fills
            // the entry with the stored type name and value; for a missing key it returns false,
            // while the plain overload returns null.
            Assert.True(loaded.GetSetting(Settings.GROUP_DEVICE_LUMENERA, Settings.DEVICE_LUMENERA_CAMERAIP, entry));
            Assert.Equal("string", entry.Type);
            Assert.Equal("camera-host", entry.Value);
            Assert.False(loaded.GetSetting(Settings.GROUP_DEVICE_LUMENERA, "missing", entry));
            Assert.Null(loaded.GetSetting(Settings.GROUP_DEVICE_LUMENERA, "missing"));
        }

        [Fact]
        public void MessageHandlerWritesItsSessionLogFile()
        {
            string directory = ElbeRenState.NewTempDirectory();
            ElbeRenState.NewSettings(directory);
            // Closes any handler left from an earlier test, so the Instance fetched next starts a
            // session under the log directory set just above.
            MessageHandler.Instance.ForceClose();
            try
            {
                MessageHandler handler = MessageHandler.Instance;
                handler.RaiseMessage(MessageHandler.MessageEventTypes.Info, "first entry");
                // Records the error count before the upper-case ERROR type is raised, which the
                // assert below expects to be counted as an Error.
                long errorsBefore = handler.MessageTypeCountError;
                handler.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "an error under another name");
                // Flushes buffered log lines so the file read below holds both messages.
                handler.FlushLogger();

                Assert.StartsWith(Path.Combine(directory, "logs"), handler.LogFilePath);
                string[] lines = File.ReadAllLines(handler.LogFilePath);
                Assert.Contains(lines, l => l.EndsWith("[Info] first entry"));
                Assert.Contains(lines, l => l.EndsWith("[ERROR] an error under another name"));
                // Counted as an Error.
                Assert.True(handler.MessageTypeCountError > errorsBefore);
            }
            finally
            {
                // Closes the session again so later tests do not keep writing into this temp
                // directory.
                MessageHandler.Instance.ForceClose();
            }
        }

        [Fact]
        public void ObjectBufferProcessesQueuedObjectsInOrder()
        {
            ObjectBuffer buffer = new ObjectBuffer("commands");
            List<object> processed = new List<object>();
            // The callback runs on the buffer's worker, hence the lock around the shared list.
            buffer.SetProcessObjectCallBack(o => { lock (processed) processed.Add(o); });
            buffer.Start();
            try
            {
                buffer.Add("home");
                buffer.AddRange(new List<object> { "tip", "grab" });
                // Waits at most 50 × 50 ms = 2.5 s for the queue to drain before stopping the
                // worker.
                for (int i = 0; i < 50 && buffer.BufferCount() > 0; i++)
                    Thread.Sleep(50);
            }
            finally
            {
                buffer.Stop();
            }
            Assert.Equal(new object[] { "home", "tip", "grab" }, processed.ToArray());
        }

        [Fact]
        public void ObjectBufferProcessesAnObjectAddedAfterAClearDuringProcessing()
        {
            ObjectBuffer buffer = new ObjectBuffer("commands");
            List<object> processed = new List<object>();
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            // The callback blocks on "home" until it is released, holding the worker mid-item
            // while the test clears and refills the queue.
            buffer.SetProcessObjectCallBack(o =>
            {
                lock (processed) processed.Add(o);
                if ("home".Equals(o))
                {
                    started.Set();
                    release.WaitOne(5000);
                }
            });
            buffer.Start();
            try
            {
                buffer.Add("home");
                Assert.True(started.WaitOne(5000));
                // Clear runs while "home" is still being processed; "grab", added after the clear,
                // must still be taken once the worker resumes.
                buffer.Clear();
                buffer.Add("grab");
                release.Set();
                for (int i = 0; i < 50 && processed.Count < 2; i++)
                    Thread.Sleep(50);
            }
            finally
            {
                buffer.Stop();
            }
            Assert.Equal(new object[] { "home", "grab" }, processed.ToArray());
        }
    }
}
