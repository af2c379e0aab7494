/*
 * Drives one capture session. Starting a capture picks the device API from the static simulation
 * flags, but the new API is swapped in only after any previous API is unhooked and shut down. The
 * swap waits in ApiShutdownCompleteAction, which runs at once when no API exists, or from the old
 * API's ShutdownComplete event otherwise. That action hooks the API events, starts the API with
 * the sample id, loads the device status, asks the owner for parameters and starts capturing.
 * Device events then update Message, the two busy flags and the image paths, and a finished
 * capture calls the owner's completion callback. Shutdown uses the same deferred path to raise
 * ReadyToClose instead of restarting.
 */
using System;
using System.Threading.Tasks;

using System.Windows.Threading;
using System.ComponentModel;

using RalreTra.ViewModels;
using RalreTra.MessageBoxControl.ViewModels;
using RalreTra.Helpers;

using LanviZa;
using LanviZa.Resources.Events;
using LanviZa.Resources.Status;
using LanviZa.Resources.Parameters;

using LanviZa.Interfaces.Api;

using LanviZa.Microi;
using LanviZa.Simulate;
using ILanviZa = LanviZa.Interfaces.Api.ILanviZa;

using System.Diagnostics;

namespace ImageCaptureModule.ViewModels
{
    public class ImageCaptureViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Passed to the API's Startup call. It is set only through SetupSampleId, so it stays null
        /// when the parameterless constructor is used alone.
        /// </summary>
        private string SampleId;

        /// <summary>
        /// The current device API. It is null until the first deferred startup action assigns it,
        /// and it is kept after shutdown, so every later start first goes through its shutdown.
        /// </summary>
        private ILanviZa api;
        /// <summary>
        /// What to run once the current API has shut down: either a new API's startup, set by
        /// SetupApi, or ShutdownClose, set by Shutdown. Whichever was assigned last is the one that
        /// runs.
        /// </summary>
        private Func<Task> ApiShutdownCompleteAction;
        /// <summary>
        /// These start false, are set only by the connection events and are never reset here. Their
        /// only use is to choose the wording of the not-found message.
        /// </summary>
        private bool MicroConnected = false;
        private bool CameraConnected = false;

        /// <summary>
        /// Owner callback that turns the loaded device status into capture parameters. A null
        /// callback or a null result stops the attempt with a settings message.
        /// </summary>
        private Func<LanviZaStatus, Task<CaptureParameters>> RequestSettingsAction;
        /// <summary>
        /// Owner callback awaited when a capture finishes, before the completion messages are
        /// shown. It may be null.
        /// </summary>
        private Func<Task> CaptureCompleteAction;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Set default values, create new datasyncs and setup commands
        /// </summary>
        public ImageCaptureViewModel()
        {
            MessageBoxViewModel = new MessageBoxViewModel();
            // Receives one entry per WellCaptureComplete event. This class only adds to it, so
            // entries from earlier captures on the same instance remain.
            ImagePaths = new RalreTra.Helpers.ThreadSafeObservableCollection<ImagePathEventArgs>();

            Message = string.Format("Press Start Capture");

            SetupCommands();
        }  // Constructor

        /// <summary>
        /// Runs the parameterless constructor first and then stores the callbacks. Nulls are
        /// accepted, because both callbacks are checked before use.
        /// </summary>
        public ImageCaptureViewModel(string sampleId, Func<LanviZaStatus, Task<CaptureParameters>> requestSettingsAction, Func<Task> captureCompleteAction) : this()
        {
            RequestSettingsAction = requestSettingsAction;
            CaptureCompleteAction = captureCompleteAction;

            SetupSampleId(sampleId);
        }

        #endregion  // Constructor

        #region Static Properties

        /// <summary>
        /// Static, so the choice applies to every instance. Simulate takes precedence over
        /// SimulateCamera when both are set. It is the program's /simulate switch.
        /// </summary>
        public static bool Simulate
        {
            // Reads and writes a static flag on WebFactory, so setting it here also changes that
            // flag for every other reader of it.
            get { return FecpakG2DataSync.Helpers.WebFactory.SimulateICD; }
            set { FecpakG2DataSync.Helpers.WebFactory.SimulateICD = value; }
        }  // Simulate

        /// <summary>
        /// Consulted only when Simulate is false. When both flags are false, the real device API is
        /// used.
        /// </summary>
        public static bool SimulateCamera
        {
            get;
            set;
        }  // Simulate Camera

        #endregion  // Static Properties

        #region Public Properties

        public MessageBoxViewModel MessageBoxViewModel
        {
            get;
            private set;
        }  // MessageBoxViewModel

        public LanviZaStatus DeviceStatus
        {
            get;
            private set;
        }  // DeviceStatus

        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                // Raises PropertyChanged only when the text actually changes, so setting the same
                // status again sends no notification.
                if (!String.Equals(value, Message))
                {
                    _Message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }  // Message

        private bool _IsCapturing = false;
        /// <summary>
        /// True while the device reports a capture in progress. The capture-start event sets it;
        /// completion, abort completion or a failed start clears it.
        /// </summary>
        public bool IsCapturing
        {
            get { return _IsCapturing; }
            set
            {
                if (value != IsCapturing)
                {
                    _IsCapturing = value;
                    RaisePropertyChanged("IsCapturing");
                }
            }

        }  // IsCapturing

        private bool _TriggeringCapture = false;
        /// <summary>
        /// True from pressing Start Capture until the capture ends or the start attempt fails.
        /// Api_AbortingCapture leaves it unchanged.
        /// </summary>
        public bool TriggeringCapture
        {
            get { return _TriggeringCapture; }
            set
            {
                if (value != TriggeringCapture)
                {
                    _TriggeringCapture = value;
                    RaisePropertyChanged("TriggeringCapture");
                }
            }

        }  // TriggeringCapture

        /// <summary>
        /// Stamped with local time when the capture-start event arrives, and read by the owner's
        /// completion callback.
        /// </summary>
        public DateTime CaptureStartTime
        {
            get;
            private set;
        }  // CaptureStartTime

        private ThreadSafeObservableCollection<ImagePathEventArgs> _ImagePaths;
        public ThreadSafeObservableCollection<ImagePathEventArgs> ImagePaths
        {
            get { return _ImagePaths; }
            private set { _ImagePaths = value; }
        }  // ImagePaths

        #endregion  // Public Properties

        #region Commands

        public RelayCommand StartCaptureCommand
        {
            get;
            set;
        }  // StartCaptureCommand

        private async void StartCaptureCommandExecute()
        {
            await StartCapture();
        }  // StartCaptureCommandExecute

        public RelayCommand AbortCaptureCommand
        {
            get;
            set;
        }  // AbortCaptureCommand

        private async void AbortCaptureCommandExecute()
        {
            await AbortCapture();
        }

        public RelayCommand InstallDriversCommand
        {
            get;
            set;
        }  // InstallDriversCommand

        private void InstallDriversCommandExecute()
        {
            InstallDrivers();
        }  // InstallDriversCommandExecute

        #endregion  // Commands

        #region Public Methods

        /// <summary>
        /// Only stores the id, which is used at the next API startup.
        /// </summary>
        public void SetupSampleId(string sampleId)
        {
            SampleId = sampleId;
        }  // SetupSampleId

        /// <summary>
        /// Replaces any pending startup with ShutdownClose, so once the API has shut down the view
        /// is told to close rather than a capture restarting. With no API, ReadyToClose is raised
        /// at once.
        /// </summary>
        public async Task Shutdown()
        {
            ApiShutdownCompleteAction = ShutdownClose;
            await CleanUpApi();
        }  // Shutdown

        #endregion  // Public Methods

        #region Events

        public event EventHandler ReadyToClose;

        #endregion  // Event

        #region Processing

        private void SetupCommands()
        {
            SetupCommand(() => StartCaptureCommand, StartCaptureCommandExecute);
            SetupCommand(() => AbortCaptureCommand, AbortCaptureCommandExecute);
            SetupCommand(() => InstallDriversCommand, InstallDriversCommandExecute);
        }  // SetupCommands

        /// <summary>
        /// Contains no awaits, so it runs synchronously. It raises ReadyToClose only when there is
        /// a subscriber.
        /// </summary>
        private async Task ShutdownClose()
        {
            if (ReadyToClose != null)
            {
                ReadyToClose(this, EventArgs.Empty);
            }
        }  // ShutdownClose

        #endregion  // Processing

        #region Image Capture

        /// <summary>
        /// Each branch passes a shared Instance object, so a repeated start can hand back the very
        /// object already held in api.
        /// </summary>
        private async Task SetupApi()
        {
            if (Simulate)
            {
                await SetupApi(LanviZaSimulate.Instance, RequestSettingsAction);
            }
            else if (SimulateCamera)
            {
                await SetupApi(LanviZaSimulateCamera.Instance, RequestSettingsAction);
            }
            else
            {
                await SetupApi(LanviZaMicroi.Instance, RequestSettingsAction);
            }
        }  // SetupApi

        /// <summary>
        /// Nothing is subscribed or started directly here. The work is parked in
        /// ApiShutdownCompleteAction and runs only after CleanUpApi has retired any previous API.
        /// </summary>
        private async Task SetupApi(ILanviZa newApi, Func<LanviZaStatus, Task<CaptureParameters>> requestSettingsAction)
        {
            ApiShutdownCompleteAction = async () =>
            {
                // Save API
                api = newApi;

                api.StreamImageCaptured += Api_StreamImageCaptured;
                api.ImageCaptured += Api_ImageCaptured;
                api.RequestInsertCassette += Api_RequestInsertCassette;

                api.WellCaptureComplete += Api_WellCaptureComplete;

                // Setup event handling
                api.CapturingImages += Api_CapturingImages;
                api.CassetteMovement += Api_CassetteMovement;
                api.CompletingStacking += Api_CompletingStacking;
                api.DetectingCassette += Api_DetectingCassette;
                api.WaitingAtWell += Api_WaitingAtWell;

                api.CameraConnected += Api_CameraConnected;
                api.MicroControllerConnected += Api_MicroControllerConnected;
                // CleanUpApi leaves this handler attached so the old API's shutdown notice can
                // still arrive. Api_ShutdownComplete removes it itself.
                api.ShutdownComplete += Api_ShutdownComplete;

                api.AbortingCapture += Api_AbortingCapture;
                api.CaptureComplete += Api_CaptureCompleteAsync;

                // Startup API
                try
                {
                    // A false result is reported as the device not being found. The wording comes
                    // from the connection flags set by earlier connection events.
                    if (await api.Startup(null, SampleId))
                    {
                        Message = string.Format("Loading MICRO-I Status");
                        LanviZaStatus status = await api.LoadStatus();

                        Message = string.Format("Loading settings for MICRO-I");
                        DeviceStatus = status;
                        // A null callback is handled the same way as a callback that found no
                        // settings.
                        CaptureParameters parameters = requestSettingsAction != null ? await requestSettingsAction(status) : null;

                        // Clearing both busy flags lets the start command be used again.
                        if (parameters == null)
                        {
                            // No settings found
                            Message = string.Format("Settings could not be loaded{0}Please try again", Environment.NewLine);
                            IsCapturing = false;
                            TriggeringCapture = false;
                        }
                        else
                        {
                            Message = string.Format("Settings Loaded Starting Capture");
                            // Progress and the end of the capture are reported through the
                            // subscribed events, not through this call.
                            await api.StartCapture(parameters);
                        }
                    }
                    else
                    {
                        // Example: if the camera is not connected but the device is, the arguments
                        // are "Camera", "" and "", so the text names only the Camera. If neither
                        // is connected it names "Camera & Device", and if only the device is
                        // missing it names "Device".
                        Message = string.Format("MICRO-I {0}{1}{2} was not found.{3}Please ensure the MICRO-I is connected, powered on & the drivers are installed.", !CameraConnected ? "Camera" : "", !CameraConnected && !MicroConnected ? " & " : "", !MicroConnected ? "Device" : "", Environment.NewLine);
                        IsCapturing = false;
                        TriggeringCapture = false;
                    }
                }
                catch (Exception e)
                {
                    // A failed start-up, status read or settings request ends this attempt like
                    // the failures above, so Start Capture can be pressed again.
                    Message = string.Format("Capture could not be started{0}{1}", Environment.NewLine, e.Message);
                    IsCapturing = false;
                    TriggeringCapture = false;
                }
            };

            // Retires the current API if there is one, which reaches the parked action through
            // ShutdownComplete. Otherwise the action runs at once.
            await CleanUpApi();
        }

        private async Task CleanUpApi()
        {
            // Every handler except ShutdownComplete is unhooked before shutdown, so the old API
            // can no longer update this view model while it stops.
            if (api != null)
            {
                api.StreamImageCaptured -= Api_StreamImageCaptured;
                api.ImageCaptured -= Api_ImageCaptured;
                api.RequestInsertCassette -= Api_RequestInsertCassette;

                api.WellCaptureComplete -= Api_WellCaptureComplete;

                // Remove event handling
                api.CapturingImages -= Api_CapturingImages;
                api.CassetteMovement -= Api_CassetteMovement;
                api.CompletingStacking -= Api_CompletingStacking;
                api.DetectingCassette -= Api_DetectingCassette;
                api.WaitingAtWell -= Api_WaitingAtWell;

                api.CameraConnected -= Api_CameraConnected;
                api.MicroControllerConnected -= Api_MicroControllerConnected;

                api.AbortingCapture -= Api_AbortingCapture;
                api.CaptureComplete -= Api_CaptureCompleteAsync;

                await api.Shutdown();
            }
            else
            {
                // With no API there is nothing to wait for, so the pending action starts
                // immediately. Its task is not awaited, so this method returns once the action
                // reaches its first pending await.
                ApiShutdownCompleteAction?.Invoke();
            }
        }  // CleanUpApi

        #region Methods

        private async Task StartCapture()
        {
            // Set before any await so the view shows the start attempt straight away.
            TriggeringCapture = true;
                       
            Message = string.Format("Connecting to MICRO-I");

            await SetupApi();
        }  // StartCapture

        private async Task AbortCapture()
        {
            // Does nothing when no API has been created yet. Otherwise, abort progress is reported
            // through AbortingCapture.
            if (api != null)
            {
                await api.AbortCapture();
            }
        }  // AbortCapture

        /// <summary>
        /// Hands the installer address to Process.Start and returns without waiting on the started
        /// process.
        /// </summary>
        private void InstallDrivers()
        {
            // open url
            Process.Start("http://deploy.vendor.example/Apps/DriverInstaller/DriverInstaller.application");
        }

        #endregion  // Methods

        #region Api Event Handlers

        /// <summary>
        /// Removes itself before running the pending action. That action may hook the same shared
        /// instance again, and without this removal there would be two subscriptions.
        /// </summary>
        private void Api_ShutdownComplete(object sender, EventArgs e)
        {
            if (api != null)
            {
                api.ShutdownComplete -= Api_ShutdownComplete;
            }

            ApiShutdownCompleteAction?.Invoke();
        }  // Api_ShutdownCompleteAction

        /// <summary>
        /// Records the reported state for the not-found message built in SetupApi.
        /// </summary>
        private void Api_MicroControllerConnected(object sender, BooleanEventArgs e)
        {
            MicroConnected = e.State;
        }  // Api_MicroControllerConnected

        private void Api_CameraConnected(object sender, BooleanEventArgs e)
        {
            CameraConnected = e.State;
        }  // Api_CameraControllerConnected

        /// <summary>
        /// As in the other BooleanEventArgs status handlers, false means the step is under way and
        /// true means it has finished.
        /// </summary>
        private void Api_WaitingAtWell(object sender, BooleanEventArgs e)
        {
            if (!e.State)
            {
                Message = string.Format("Sample is stablizing");
            }
            else
            {
                Message = string.Format("Sample stablized");
            }
        }  // Api_WaitingAtWell

        private void Api_DetectingCassette(object sender, BooleanEventArgs e)
        {
            if (!e.State)
            {
                Message = string.Format("Detecting cassette");
            }
            else
            {
                Message = string.Format("Cassette found");
            }
        }  // Api_DetectingCassette

        private void Api_CompletingStacking(object sender, BooleanEventArgs e)
        {
            if (!e.State)
            {
                Message = string.Format("Completing Image Stacking");
            }
            else
            {
                Message = string.Format("Image Staking Complete");
            }
        }  // Api_CompletingStacking

        /// <summary>
        /// Example: cassette 2 of 3 heading for well 4 shows "Moving cassette 2 of 3 to well 4"
        /// until AtWell becomes true.
        /// </summary>
        private void Api_CassetteMovement(object sender, CassetteMovementEventArgs e)
        {
            if (!e.AtWell)
            {
                Message = string.Format("Moving cassette {0} of {1} to well {2}", e.CassetteNumber, e.TotalCassettes, e.WellNumber);
            }
            else
            {
                Message = string.Format("Cassette {0} of {1} is at well {2}", e.CassetteNumber, e.TotalCassettes, e.WellNumber);
            }
        }  // Api_CassetteMovement

        private void Api_CapturingImages(object sender, BooleanEventArgs e)
        {
            if (!e.State)
            {
                Message = string.Format("Capturing images");
            }
            else
            {
                Message = string.Format("Images Captured");
            }
        }  // Api_CapturingImages

        /// <summary>
        /// Collects the image paths of each finished well. The owner reads the whole list when the
        /// capture completes.
        /// </summary>
        private void Api_WellCaptureComplete(object sender, ImagePathEventArgs e)
        {
            ImagePaths.Add(e);
        }  // Api_WellCaptureComplete

        private void Api_RequestInsertCassette(object sender, CancelEventArgs e)
        {
            Message = string.Format("Please Insert a Cassette");

            // Result blocks the thread raising the event until the user answers, so the API sees
            // the choice when this handler returns. Cancel is set only when the Cancel button is
            // chosen.
            MessageResult result = MessageBoxViewModel.DisplayMessage("Please Insert a Cassette", "Insert Cassette", MessageButton.OkCancel).Result;
            e.Cancel = result == MessageResult.Cancel;
        }  // Api_RequestInsertCassette
        
        private void Api_AbortingCapture(object sender, BooleanEventArgs e)
        {
            if (!e.State)
            {
                Message = string.Format("Cancelling capture and ejecting cassette");
            }
            else
            {
                // Only IsCapturing is cleared here; TriggeringCapture stays as it was.
                Message = string.Format("Capture has been cancelled{0}Press Start Capture", Environment.NewLine);
                IsCapturing = false;
            }
        }  // Api_AbortingCapture

        /// <summary>
        /// The same event marks both ends of a capture: false means it has begun and true means it
        /// has finished. Because the handler is async void, the raiser cannot wait for the images
        /// to be stored.
        /// </summary>
        private async void Api_CaptureCompleteAsync(object sender, BooleanEventArgs e)
        {
            if (!e.State)
            {
                CaptureStartTime = DateTime.Now;

                Message = string.Format("Starting Capture");
            }
            else
            {
                Message = string.Format("Storing Images");

                if (CaptureCompleteAction != null)
                {
                    // The owner stores the images here, reading CaptureStartTime, DeviceStatus and
                    // ImagePaths set earlier in the session.
                    await CaptureCompleteAction();
                }

                Message = string.Format("Images Stored");
                Message = string.Format("Capture Completed");
            }

            // Shutdown image capturing
            IsCapturing = !e.State;
            // Traced: a false state leaves IsCapturing true for the running capture, and a true
            // state sets it false. In both cases the start request is over.
            TriggeringCapture = false;
        }  // Api_CaptureComplete

        /// <summary>
        /// Hooked and unhooked with the other events, but the image is not used here.
        /// </summary>
        private void Api_ImageCaptured(object sender, CameraImageEventArgs e)
        {
        }  // Api_ImageCaptured

        private void Api_StreamImageCaptured(object sender, CameraImageEventArgs e)
        {
        }  // Api_StreamImageCaptured

        #endregion  // Api Event Handlers

        #endregion  // Image Capture

    }  // Class ImageCaptureViewModel
}  // Namespace ImageCaptureModule.ViewModels
