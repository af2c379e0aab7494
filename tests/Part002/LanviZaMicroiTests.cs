/*
 * Checks that LanviZaMicroi.Startup, with the serial port wrapper's simulation switched off,
 * returns false on a machine with no micro-controller attached and raises MicroControllerConnected
 * twice, each time with State false. Simulate is a flag on a shared singleton, so it is saved
 * first and restored in finally after Shutdown, leaving the wrapper as later tests expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LanviZa.MicroController.SerialPort;
using LanviZa.Microi;
using Xunit;

namespace Enterprise.Tests.Part002
{
    [Collection("LanviZa devices")]
    public class LanviZaMicroiTests
    {
        [Fact(Timeout = 300000)]
        public async Task Startup_OnRealDevices_FindsNoMicroControllerHere_AndReportsIt()
        {
            bool simulate = SerialPortWrapper.Instance.Simulate;
            SerialPortWrapper.Instance.Simulate = false;
            var api = LanviZaMicroi.Instance;
            var microConnected = new List<bool>();
            api.MicroControllerConnected += (s, e) => microConnected.Add(e.State);
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), "microi-" + Guid.NewGuid().ToString("N"));
                Assert.False(await api.Startup(folder, "microi"));
                Assert.Equal(new List<bool> { false, false }, microConnected);
            }
            finally
            {
                await api.Shutdown();
                SerialPortWrapper.Instance.Simulate = simulate;
            }
        }
    }
}
