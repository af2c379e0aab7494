/*
 * Declares the host-facing microscope API as task-returning commands: start-up, status, capture
 * and abort, eject, single images, streaming and auto exposure. Its events report images, each
 * capture stage, whether the camera and the micro-controller are connected, and completion.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using LanviZa.Resources.Events;
using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;

namespace LanviZa.Interfaces.Api
{
    /// <summary>
    ///     The microscope API a host program drives: connect, report status, run a cassette capture and shut down.
    /// </summary>
    public interface ILanviZa
    {
        event EventHandler<CameraImageEventArgs> StreamImageCaptured;
        event EventHandler<CameraImageEventArgs> ImageCaptured;
        /// <summary>
        /// Handlers get a CancelEventArgs, whose Cancel flag they can set in answer to the request.
        /// </summary>
        event EventHandler<CancelEventArgs> RequestInsertCassette;
        event EventHandler<ImagePathEventArgs> WellCaptureComplete;

        event EventHandler<CassetteMovementEventArgs> CassetteMovement;
        event EventHandler<BooleanEventArgs> DetectingCassette;
        event EventHandler<BooleanEventArgs> WaitingAtWell;
        event EventHandler<BooleanEventArgs> CapturingImages;
        event EventHandler<BooleanEventArgs> CompletingStacking;

        event EventHandler<BooleanEventArgs> CameraConnected;
        event EventHandler<BooleanEventArgs> MicroControllerConnected;
        /// <summary>
        /// The only event here that carries plain EventArgs rather than a specific argument type.
        /// </summary>
        event EventHandler ShutdownComplete;
        event EventHandler<BooleanEventArgs> AbortingCapture;

        event EventHandler<BooleanEventArgs> CaptureComplete;

        Task<bool> Startup(string outputPath, string outputPrefix);

        Task<LanviZaStatus> LoadStatus();

        Task StartCapture(CaptureParameters captureParameters);

        Task AbortCapture();

        Task EjectCasette();

        Task Shutdown();

        Task<byte[]> CaptureImage();

        Task EnableStreaming(bool enable);

        /// <summary>
        /// Returns a double, the same type that ICamera's SetExposure takes and its RunAutoExposure
        /// returns.
        /// </summary>
        Task<double> RunAutoExposure();
    }
}
