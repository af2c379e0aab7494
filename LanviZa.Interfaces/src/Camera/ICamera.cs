/*
 * Declares a camera driver in which connecting and disconnecting take no arguments. Every other
 * operation is a task that also takes a CancellationTokenSource, so callers pass the source itself
 * rather than a token.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using LanviZa.Resources.Events;
using LanviZa.Resources.Status;

namespace LanviZa.Interfaces.Camera
{
    /// <summary>
    ///     A microscope camera: connect, expose, capture JPEG frames, stream and report status.
    /// </summary>
    public interface ICamera
    {
        event EventHandler<CameraImageEventArgs> StreamImageCaptured;

        Task<bool> Connect();

        Task Disconnect();

        Task<byte[]> CaptureImage(CancellationTokenSource cancelToken);

        Task SetExposure(double exposure, CancellationTokenSource cancelToken);

        Task EnableStreaming(bool enable, CancellationTokenSource cancelToken);

        Task EnableLowResolution(CancellationTokenSource cancelToken);

        Task EnableMediumResolution(CancellationTokenSource cancelToken);

        Task EnableHighResolution(CancellationTokenSource cancelToken);

        /// <summary>
        /// The bounding box is optional and null means none; returns a double, the same type
        /// SetExposure takes.
        /// </summary>
        Task<double> RunAutoExposure(Rectangle? boundingBox, CancellationTokenSource cancelToken);

        Task<CameraStatus> GetStatus(CancellationTokenSource cancelToken);
    }
}
