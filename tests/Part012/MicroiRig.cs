using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ArduinoSerialSimulator;
using ElbeRen;
using FecpakG2DataSync.Helpers;
using Xunit;

namespace Enterprise.Tests.Part012
{
    /// <summary>
    /// IxvoTra.API.LanviZa's stand-ins for 012's view models: the Arduino firmware simulator behind
    /// a pseudo-terminal that MeldatroMicro finds as /dev/ttyUSB*, and the uEye camera stand-in
    /// (told where the cassette is through a light path file of the rig's own); the lab web API is
    /// stood in for on 127.0.0.1.
    /// </summary>
    public abstract class MicroiRig : IDisposable
    {
        protected readonly LabApiStandIn api = new LabApiStandIn();
        private readonly Process socat;
        private readonly SerialSimulatorBridge bridge;
        // A serial device the API's port search lists under Mono (creating it needs root).
        private const string link = "/dev/ttyUSB012";
        private readonly string devicePath = Path.Combine(Path.GetTempPath(), "Part012-" + Guid.NewGuid().ToString("N"));
        private readonly string lightPathBefore = Environment.GetEnvironmentVariable("STANDIN_LIGHT_PATH");

        protected MicroiRig()
        {
            // The local store (application data folder) is empty for each test.
            Directory.CreateDirectory(devicePath + "-data");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", devicePath + "-data");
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
                Environment.SetEnvironmentVariable("STANDIN_LIGHT_PATH", devicePath + "-light");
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

        public virtual void Dispose()
        {
            if (bridge != null) bridge.Stop();
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit(5000);
            // Killed outright, socat leaves its links behind.
            File.Delete(link);
            File.Delete(devicePath);
            Environment.SetEnvironmentVariable("STANDIN_LIGHT_PATH", lightPathBefore);
            api.Dispose();
            try { Directory.Delete(devicePath + "-data", true); } catch { }
        }

        protected static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }
}
