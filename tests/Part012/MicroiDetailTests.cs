using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ArduinoSerialSimulator;
using ElbeRen;
using FecpakG2DataSync.Helpers;
using ImageCaptureLibrary.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part012
{
    /// <summary>
    /// The older device setup (Micro-I details and calibration) driving IxvoTra.API.LanviZa on its
    /// stand-ins: the Arduino firmware simulator behind a pseudo-terminal that MeldatroMicro finds
    /// as /dev/ttyUSB*, and the uEye camera stand-in; the lab web API is stood in for on 127.0.0.1.
    /// </summary>
    [Collection("WebFactory.UrlBase")]
    public class MicroiDetailTests : IDisposable
    {
        private readonly LabApiStandIn api = new LabApiStandIn();
        private readonly Process socat;
        private readonly SerialSimulatorBridge bridge;
        // A serial device the API's port search lists under Mono (creating it needs root).
        private const string link = "/dev/ttyUSB012";
        private readonly string devicePath = Path.Combine(Path.GetTempPath(), "Part012-" + Guid.NewGuid().ToString("N"));

        public MicroiDetailTests()
        {
            WebFactory.UrlBase = api.UrlBase;
            // The camera controller reads the settings 027 ships beside its assembly.
            typeof(Settings).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Settings.GetSettings(Path.Combine(Path.GetDirectoryName(new Uri(typeof(IxvoTra.MeldatroCore).Assembly.CodeBase).LocalPath), "settings.xml"));
            // The API logs its host program (Assembly.GetEntryAssembly()); a test domain has none,
            // so the stand-in's own program (it only prints its usage) is run once to be that host.
            if (Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(new Uri(typeof(SerialSimulatorBridge).Assembly.CodeBase).LocalPath);
            }
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={link} pty,raw,echo=0,link={devicePath}") { UseShellExecute = false });
            try
            {
                WaitFor(() => File.Exists(link) && File.Exists(devicePath), 10, "the serial line");
                bridge = new SerialSimulatorBridge(devicePath);
                bridge.Start();
            }
            catch
            {
                // xunit does not dispose a test class whose constructor failed.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (bridge != null) bridge.Stop();
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit(5000);
            // Killed outright, socat leaves its links behind.
            File.Delete(link);
            File.Delete(devicePath);
            api.Dispose();
        }

        private static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void Details_are_read_from_the_device_and_the_session_closed_again()
        {
            var vm = new MicroiDetailViewModel();
            vm.DetailsCommand.Execute();

            WaitFor(() => vm.Message == "MICRO-I Shutdown Complete", 90, "the details run to close the device");
            // The simulated firmware's serial number, from the device's status events.
            Assert.Equal("S!MU1A70R", vm.Status.MeldatroSerial);
            Assert.False(string.IsNullOrEmpty(vm.Status.CurrentLogPath));

            var closed = new ManualResetEventSlim();
            vm.CloseView += (s, e) => closed.Set();
            vm.Closing();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void Calibration_fetches_the_settings_from_the_API_and_stops_when_there_are_none()
        {
            api.On("api/ICD/UeyeCalibrationSettings", "null");
            var vm = new MicroiDetailViewModel();
            vm.CalibrateCommand.Execute();

            WaitFor(() => vm.Message == "Could not load MICRO-I Calibration Settings", 90, "the settings request");
            Assert.Equal("GET api/ICD/UeyeCalibrationSettings", api.Lines.Single());

            var closed = new ManualResetEventSlim();
            vm.CloseView += (s, e) => closed.Set();
            vm.Closing();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
        }
    }
}
