using System.Threading.Tasks;
using LanviZa.Log;
using LanviZa.MicroController.Kamahi;
using LanviZa.MicroController.SerialPort;
using LanviZa.Simulator.Com;
using Xunit;

namespace Enterprise.Tests.Part020
{
    /// <summary>
    /// The Kamahi micro-controller driven over the serial wrapper in simulate mode, answered by the
    /// project's firmware simulator.
    /// </summary>
    [Collection("LanviZa devices")]
    public class KamahiMicroControllerTests
    {
        /// <summary>
        /// A move's wait can end on the previous move's "Finished GO", so the firmware may still be
        /// stepping when the call returns: the state is awaited for a few seconds.
        /// </summary>
        private static async Task<bool> Eventually(System.Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            return condition();
        }

        [Fact(Timeout = 300000)]
        public async Task MovesLightsAndStatus_ReachTheSimulatedFirmware()
        {
            MessageLog.Instance.StartLog(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kamahi-" + System.Guid.NewGuid().ToString("N")), "kamahi");
            SerialPortWrapper.Instance.Simulate = true;
            var firmware = MicroControllerSimulator.Instance;
            firmware.ConnectPower();
            var micro = MicroController.Instance;
            try
            {
                Assert.True(await micro.Connect());

                await micro.SetIllumination(40, null);
                Assert.Equal(40, firmware.illLedValue);

                await micro.SetBlueStatusLightOn(true, null);
                Assert.True(firmware.statusValueBlue);

                Assert.True(await micro.CameraGotoHome(null));
                await micro.CameraGoUp(100, null);
                Assert.True(await Eventually(() => firmware.LoffsetFromHome == -100));
                Assert.True(await micro.CameraGotoHome(null));
                Assert.True(await Eventually(() => firmware.LAtHome));

                int position = firmware.Sposition;
                await micro.CassetteGoForward(50, null);
                Assert.True(await Eventually(() => firmware.Sposition == position + 50));
                await micro.CassetteGoBackward(20, null);
                Assert.True(await Eventually(() => firmware.Sposition == position + 30));

                var status = await micro.GetStatus(null);
                Assert.Equal(40, status.IlluminationValue);
                Assert.True(status.BlueLedOn);
                Assert.Equal("2.1", status.PcbVersion);
            }
            finally
            {
                await micro.Disconnect();
                firmware.DisconnectPower();
                MessageLog.Instance.CloseLog();
            }

            // Disconnecting turns the lights off.
            Assert.Equal(0, firmware.illLedValue);
        }

        [Fact(Timeout = 300000)]
        public async Task GetStatus_AfterTenSecondsOfSilence_WaitsForTheReply()
        {
            MessageLog.Instance.StartLog(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kamahi-" + System.Guid.NewGuid().ToString("N")), "kamahi");
            SerialPortWrapper.Instance.Simulate = true;
            var firmware = MicroControllerSimulator.Instance;
            firmware.ConnectPower();
            var micro = MicroController.Instance;
            try
            {
                Assert.True(await micro.Connect());

                // The line stays silent past the 10 s limit, and the firmware answers the status
                // request half a second after it was sent.
                firmware.DisconnectPower();
                await Task.Delay(11000);
                var request = micro.GetStatus(null);
                await Task.Delay(500);
                firmware.ConnectPower();

                var status = await request;
                Assert.NotNull(status);
                Assert.Equal("2.1", status.PcbVersion);
            }
            finally
            {
                await micro.Disconnect();
                firmware.DisconnectPower();
                MessageLog.Instance.CloseLog();
            }
        }
    }
}
