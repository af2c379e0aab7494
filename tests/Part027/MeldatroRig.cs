using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ArduinoSerialSimulator;
using ElbeRen;
using LanviZa;
using Xunit;

namespace Enterprise.Tests.Part027
{
    /// <summary>
    /// The microscope API on this machine's stand-ins: the Arduino is part 023's firmware
    /// simulator on one end of a pseudo-terminal pair whose other end is linked as
    /// /dev/ttyUSB027-&lt;id&gt; (a serial device the API's port search lists under Mono; creating
    /// it needs root), the camera is the uEye stand-in found through 001/006 with the
    /// settings.xml 027 ships; the bridge tells the camera where the cassette is through a light
    /// path file of the rig's own. The API is started and left ready to receive commands.
    /// </summary>
    public sealed class MeldatroRig : IDisposable
    {
        private const string DevicePrefix = "/dev/ttyUSB027-";

        public readonly string Device;
        private readonly Process socat;
        private readonly string deviceEnd;
        private readonly SerialSimulatorBridge bridge;
        private readonly string lightPathBefore = Environment.GetEnvironmentVariable("STANDIN_LIGHT_PATH");
        private readonly object eventsLock = new object();
        private readonly List<MeldatroEventArgs> events = new List<MeldatroEventArgs>();
        private bool closed;

        public IxvoTra.API.LanviZa Api { get; private set; }

        public MeldatroRig()
        {
            // The camera controller reads the settings 027 ships beside its assembly.
            typeof(Settings).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Settings.GetSettings(Path.Combine(Path.GetDirectoryName(new Uri(typeof(IxvoTra.MeldatroCore).Assembly.CodeBase).LocalPath), "settings.xml"));

            deviceEnd = Path.Combine(Path.GetTempPath(), "Part027_arduino_" + Guid.NewGuid().ToString("N"));
            // A link of its own per rig: a socat of an earlier rig (or run) removes its link when
            // it ends, whatever the link points to by then.
            Device = DevicePrefix + Guid.NewGuid().ToString("N").Substring(0, 8);
            socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + Device + " pty,raw,echo=0,link=" + deviceEnd) { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 50 && !(File.Exists(Device) && File.Exists(deviceEnd)); i++)
                {
                    Thread.Sleep(100);
                }
                Environment.SetEnvironmentVariable("STANDIN_LIGHT_PATH", deviceEnd + "-light");
                bridge = new SerialSimulatorBridge(deviceEnd);
                bridge.Start();

                // The API logs the host program it runs in (Assembly.GetEntryAssembly()); a test
                // domain has none, so the stand-in's own program is run once (it only prints its
                // usage) to be that host.
                if (Assembly.GetEntryAssembly() == null)
                {
                    AppDomain.CurrentDomain.ExecuteAssembly(new Uri(typeof(SerialSimulatorBridge).Assembly.CodeBase).LocalPath);
                }
                Start();
            }
            catch
            {
                // xunit does not dispose a test class whose constructor failed.
                Dispose();
                throw;
            }
        }

        private void Start()
        {
            Api = new IxvoTra.API.LanviZa();
            Api.TheMeldatroEventHandler += (sender, args) => { lock (eventsLock) { events.Add(args); Monitor.PulseAll(eventsLock); } };
            // Stand-in settings: no settle waits.
            MeldatroProperties properties = MeldatroProperties.GetDefault();
            properties.WaitTimeBeforeMeasuremntInitialSec = 0;
            properties.WaitTimeBeforeMeasuremntAfterMoveSec = 0;
            // A quarter of the simulated sensor's width keeps the image work short.
            properties.CameraUEyeHighResSizeScaler = 4;
            Api.Properties = properties;
            Assert.True(WaitFor(MeldatroConstants.EventTypes.ReadyToReceiveCommands, 60000) >= 0, "the API did not get ready");
        }

        /// <summary>
        /// Waits for the core event of the type raised after this call started, running the action
        /// once the wait is set up; false on time-out.
        /// </summary>
        public bool RunAndWaitForCore(Action anAction, IxvoTra.MeldatroCoreEventArgs.EventTypes aType, int aTimeoutMs)
        {
            using (ManualResetEvent raised = new ManualResetEvent(false))
            {
                IxvoTra.MeldatroCore.MeldatroCoreEventHandlerDel handler = (sender, args) => { if (args.EventType == aType) raised.Set(); };
                Api.TheMeldatroCore.TheMeldatroCoreEventHandler += handler;
                try
                {
                    anAction();
                    return raised.WaitOne(aTimeoutMs);
                }
                finally
                {
                    Api.TheMeldatroCore.TheMeldatroCoreEventHandler -= handler;
                }
            }
        }

        /// <summary>The events raised so far, in order.</summary>
        public List<MeldatroConstants.EventTypes> Events
        {
            get { lock (eventsLock) { return events.Select(e => e.EventType).ToList(); } }
        }

        public int Count
        {
            get { lock (eventsLock) { return events.Count; } }
        }

        /// <summary>
        /// Waits for an event of the type raised at or after position aFrom; returns its position,
        /// or -1 on time-out.
        /// </summary>
        public int WaitFor(MeldatroConstants.EventTypes aType, int aTimeoutMs, int aFrom = 0)
        {
            DateTime end = DateTime.Now.AddMilliseconds(aTimeoutMs);
            lock (eventsLock)
            {
                while (true)
                {
                    for (int i = aFrom; i < events.Count; i++)
                    {
                        if (events[i].EventType == aType)
                        {
                            return i;
                        }
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        return -1;
                    }
                    Monitor.Wait(eventsLock, left);
                }
            }
        }

        public MeldatroEventArgs this[int anIndex]
        {
            get { lock (eventsLock) { return events[anIndex]; } }
        }

        public void Close()
        {
            if (!closed && Api != null)
            {
                closed = true;
                Api.Close();
                Api.Dispose();
            }
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            finally
            {
                try
                {
                    // The bridge stops before its line goes away.
                    if (bridge != null)
                    {
                        bridge.Stop();
                    }
                }
                finally
                {
                    if (!socat.HasExited)
                    {
                        socat.Kill();
                    }
                    socat.WaitForExit(5000);
                    // Killed outright, socat leaves its links behind.
                    File.Delete(Device);
                    File.Delete(deviceEnd);
                    Environment.SetEnvironmentVariable("STANDIN_LIGHT_PATH", lightPathBefore);
                }
            }
        }
    }
}
