/*
 * Declares the micro-controller commands as tasks: moving the camera actuator and the cassette
 * stepper by an integer delta, homing, status lights, illumination, stepper sleep settings and
 * status. All but Connect, Disconnect and EmergencyStop also take a CancellationTokenSource.
 */
using System.Threading;
using System.Threading.Tasks;
using LanviZa.Resources.Status;

namespace LanviZa.Interfaces.MicroController
{
    /// <summary>
    ///     The instrument's micro-controller: camera actuator, cassette stepper, lights and status.
    /// </summary>
    public interface IMicroController
    {
        Task<bool> Connect();

        Task Disconnect();

        Task CameraGoUp(int delta, CancellationTokenSource cancelToken);

        Task CameraGoDown(int delta, CancellationTokenSource cancelToken);

        /// <summary>
        /// Unlike the other camera and cassette moves, homing answers with a bool.
        /// </summary>
        Task<bool> CameraGotoHome(CancellationTokenSource cancelToken);

        Task CassetteGoForward(int delta, CancellationTokenSource cancelToken);

        Task CassetteGoBackward(int delta, CancellationTokenSource cancelToken);

        Task<MicroControllerStatus> GetStatus(CancellationTokenSource cancelToken);

        Task SetBlueStatusLightOn(bool on, CancellationTokenSource cancelToken);

        Task SetGreenStatusLightOn(bool on, CancellationTokenSource cancelToken);

        Task SetRedStatusLightOn(bool on, CancellationTokenSource cancelToken);

        Task SetIllumination(int illumination, CancellationTokenSource cancelToken);

        Task SetCassetteSleepAfterGo(bool sleep, CancellationTokenSource cancelToken);

        Task SetCameraSleepAfterGo(bool sleep, CancellationTokenSource cancelToken);

        Task SleepCassetteStepper(bool sleep, CancellationTokenSource cancelToken);

        Task SleepCameraAcctuator(bool sleep, CancellationTokenSource cancelToken);

        /// <summary>
        /// Takes no cancellation source, so no source can cancel it.
        /// </summary>
        Task EmergencyStop();
    }
}
