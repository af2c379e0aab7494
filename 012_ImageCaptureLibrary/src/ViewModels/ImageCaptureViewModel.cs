/*
 * Runs one sample capture on the device and keeps its images in the local store. StartCapture
 * checks that there is a sample, asking the host through StartingCapture when there is none, then
 * creates the API object and subscribes to it. After that the device's events drive the run: the
 * first ready event applies the settings and starts the measurement, each stacked image is stored,
 * and the device is closed once the measurement has ended and no stack is pending. The disconnect
 * event ends each run in ApiClosed, which raises CleanClose after a stop through Closing, and
 * otherwise raises CaptureFinished and, if asked, CloseView.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using FecpakG2DataSync.Sync;
using LanviZa;
using RalreTra.ViewModels;
using DataSyncEntities = FecpakG2DataSync.Entities;

namespace ImageCaptureLibrary.ViewModels
{
    /// <summary>
    /// Capture of one sample on the Micro-I through IxvoTra.API.LanviZa: opens the device, takes the
    /// measurement once the device is ready, keeps each well's focus-stacked image in the local
    /// store (the sync uploads it) and closes the device again.
    /// </summary>
    public class ImageCaptureViewModel : ViewModelBase
    {
        /// <summary>
        /// Created anew by each StartCapture and set back to null by ApiClosed or DoDispose, so
        /// null means no device session is open.
        /// </summary>
        private ILanviZa theApi;
        /// <summary>
        /// Set on the first ready event of a capture so that later ready events neither reload the
        /// settings nor call TakeMeasurement again.
        /// </summary>
        private bool measurementStarted = false;
        /// <summary>
        /// Set by Closing. It stops a late ready event from starting a measurement, lets the
        /// eject-done event close the device, and makes ApiClosed raise CleanClose instead of
        /// CaptureFinished.
        /// </summary>
        private bool closeRequested = false;
        // Focus stacks run on after the measurement has ended; the device is closed once the
        // measurement has finished and every stack started has been stored.
        private readonly object stackLock = new object();
        /// <summary>
        /// Example: two stacks start, so the count is 2, and then the measurement ends; the close
        /// waits until the second stacked image is stored and the count is back at 0.
        /// </summary>
        private int stacksPending;
        private bool measurementFinished;
        /// <summary>
        /// Camera kind taken from the latest Status event. StartCapture does not clear it, so a
        /// capture whose ready event comes before any Status event uses the previous capture's
        /// value, or null on the first capture.
        /// </summary>
        private string cameraType;
        private readonly bool closeWhenFinished;
        private readonly bool useOfflineData;

        /// <summary>
        /// closeWhenFinished raises CloseView after a finished capture; autoStart starts the capture
        /// at once when a sample id is given; useOfflineData keeps the animal types and images in the
        /// local store.
        /// </summary>
        public ImageCaptureViewModel(bool closeWhenFinished, int? sampleId, bool autoStart, bool useOfflineData)
        {
            // These flags and the collections must be set before RefreshClientAnimalTypes runs,
            // because it reads useOfflineData and calls Clear on AnimalTypes.
            this.closeWhenFinished = closeWhenFinished;
            this.useOfflineData = useOfflineData;
            AnimalTypes = new ObservableCollection<DataSyncEntities.AnimalTypeLookup>();
            Uploads = new ObservableCollection<ImageUploadState>();
            StartCaptureCommand = new RelayCommand(StartCapture);
            RefreshClientAnimalTypes();
            SetupSampleId(sampleId);
            // autoStart is ignored when there is no sample id, since no StartingCapture handler
            // can be attached while the constructor is still running.
            if (autoStart && sampleId.HasValue) StartCapture();
        }

        /// <summary>
        /// CloseView follows CaptureFinished only when closeWhenFinished is set. CleanClose instead
        /// follows a stop requested through Closing, or is raised at once when nothing is running.
        /// </summary>
        public event EventHandler CloseView;
        public event EventHandler CaptureFinished;
        public event EventHandler StartingCapture;
        public event EventHandler CleanClose;

        public RelayCommand StartCaptureCommand { get; private set; }

        public bool HideAboutAndClose { get; set; }

        public int? SampleId { get; private set; }

        public ObservableCollection<DataSyncEntities.AnimalTypeLookup> AnimalTypes { get; private set; }

        /// <summary>
        /// One entry per image kept from this capture.
        /// </summary>
        public ObservableCollection<ImageUploadState> Uploads { get; private set; }

        private DataSyncEntities.AnimalTypeLookup _selectedAnimalType;
        public DataSyncEntities.AnimalTypeLookup SelectedAnimalType
        {
            get { return _selectedAnimalType; }
            set { _selectedAnimalType = value; RaisePropertyChanged(() => SelectedAnimalType); }
        }

        private bool _isCapturing;
        public bool IsCapturing
        {
            get { return _isCapturing; }
            // Raises the notification only on a real change. StartCapture sets it true and only
            // ApiClosed sets it false, so it blocks a second capture while a session is open.
            private set { if (value != _isCapturing) { _isCapturing = value; RaisePropertyChanged(() => IsCapturing); } }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { if (!string.Equals(value, _message)) { _message = value; RaisePropertyChanged(() => Message); } }
        }

        /// <summary>
        /// Public so that a StartingCapture handler can hand the new sample id back before
        /// StartCapture checks it again.
        /// </summary>
        public void SetupSampleId(int? sampleId)
        {
            SampleId = sampleId;
            RaisePropertyChanged(() => SampleId);
        }

        public void RefreshClientAnimalTypes()
        {
            AnimalTypes.Clear();
            // The list is cleared first, so with useOfflineData false it ends up empty while the
            // current selection is left as it was.
            if (!useOfflineData) return;
            foreach (var animalType in ClientSyncData.Instance.ReturnAnimalTypes()) AnimalTypes.Add(animalType);
            // An existing selection is kept even if it is not in the reloaded list; otherwise the
            // first type is picked, or null when the store returned none.
            if (SelectedAnimalType == null) SelectedAnimalType = AnimalTypes.FirstOrDefault();
        }

        /// <summary>
        /// Back to the state before a capture, keeping the animal types.
        /// </summary>
        public void Reset()
        {
            // IsCapturing and the device object are left untouched, so calling this during a
            // capture does not stop the device.
            SampleId = null;
            measurementStarted = false;
            closeRequested = false;
            Uploads.Clear();
            Message = "Press Start Capture";
        }

        /// <summary>
        /// Starts a capture. Without a sample id the host is asked (StartingCapture) to make the
        /// submission for the selected animal type and hand its sample id back.
        /// </summary>
        public void StartCapture()
        {
            if (IsCapturing) return;
            // When no sample id exists yet, the host needs the selected animal type to create the
            // submission.
            if (!SampleId.HasValue && SelectedAnimalType == null)
            {
                Message = "Please select an animal type";
                return;
            }
            // Raised even when a sample id is already set. If no handler supplies an id, SampleId
            // stays null and the check below ends the call.
            if (StartingCapture != null) StartingCapture(this, EventArgs.Empty);
            if (!SampleId.HasValue)
            {
                Message = "No sample to capture";
                return;
            }

            // Per-capture state is reset here because the same view model runs repeated captures.
            // A measurementFinished value left over from an aborted run would let the first
            // stacked image close the new session.
            IsCapturing = true;
            measurementStarted = false;
            closeRequested = false;
            stacksPending = 0;
            measurementFinished = false;
            Message = "Connecting to the MICRO-I";
            // Nothing is sent to the device here; the capture moves forward only through the
            // events that the new object raises to the handler.
            theApi = new IxvoTra.API.LanviZa();
            theApi.TheMeldatroEventHandler += theApi_TheMeldatroEventHandler;
        }

        /// <summary>
        /// Stops a running capture: abort, eject, close; CleanClose follows once the device is closed.
        /// </summary>
        public void Closing()
        {
            // With no session open there is nothing to stop, so CleanClose is raised at once.
            if (!IsCapturing || theApi == null)
            {
                if (CleanClose != null) CleanClose(this, EventArgs.Empty);
                return;
            }
            closeRequested = true;
            Message = "Stopping the capture";
            // Only the abort is sent here; the eject and the close follow from the
            // UserAbortProcedure and EjectCassetteCommandDone events.
            theApi.AbortTakeMeasurement();
        }

        private void theApi_TheMeldatroEventHandler(object sender, MeldatroEventArgs args)
        {
            switch (args.EventType)
            {
                case MeldatroConstants.EventTypes.ReadyToReceiveCommands:
                    if (!measurementStarted && !closeRequested)
                    {
                        // Set before the settings are loaded, so a failed load is not retried on
                        // the next ready event.
                        measurementStarted = true;
                        if (!ApplySampleParameters())
                        {
                            Message = "Settings could not be loaded, please synchronize and try again";
                            CloseApi();
                            break;
                        }
                        Message = "Capturing images";
                        theApi.TakeMeasurement();
                    }
                    break;
                case MeldatroConstants.EventTypes.Status:
                    if (args.Status != null) cameraType = args.Status.cameraType;
                    break;
                case MeldatroConstants.EventTypes.CassetteResetToStart:
                    Message = "Please Insert Cassette";
                    break;
                case MeldatroConstants.EventTypes.DetectedCassette:
                    Message = "Cassette Detected";
                    break;
                case MeldatroConstants.EventTypes.ImagesStackStarting:
                    // The counter is changed under stackLock, the same lock that CloseWhenStored
                    // uses to read it.
                    lock (stackLock) stacksPending++;
                    break;
                case MeldatroConstants.EventTypes.ImagesStacked:
                    StoreImage(args.Data);
                    // The count goes down only after StoreImage returns, so the close below cannot
                    // happen before this image is stored.
                    lock (stackLock) stacksPending--;
                    CloseWhenStored();
                    break;
                case MeldatroConstants.EventTypes.MeldatroCore:
                    Message = "Capture complete";
                    // CloseWhenStored closes now only if no stack is pending; otherwise the last
                    // ImagesStacked event does it.
                    lock (stackLock) measurementFinished = true;
                    CloseWhenStored();
                    break;
                // Raised once the aborted measurement has let go of the device; the eject is
                // refused while the measurement still runs (as at AbortedTakeMeasurementCommand).
                case MeldatroConstants.EventTypes.UserAbortProcedure:
                    theApi.EjectCassette();
                    break;
                case MeldatroConstants.EventTypes.EjectCassetteCommandDone:
                    if (closeRequested) CloseApi();
                    break;
                case MeldatroConstants.EventTypes.ErrorDeviceNotReadyForMeasurement:
                case MeldatroConstants.EventTypes.MaeasurementMicroNoisy:
                    Message = "The MICRO-I is not ready, please check it and try again";
                    // No abort or eject is sent on this path; the device is closed directly, and
                    // since closeRequested is false, a following disconnect makes ApiClosed raise
                    // CaptureFinished.
                    CloseApi();
                    break;
                case MeldatroConstants.EventTypes.ComponentsDisconnected:
                    // ApiClosed runs only from this event, so each path that calls CloseApi
                    // finishes here once the device reports the disconnect.
                    ApiClosed();
                    break;
            }
        }

        /// <summary>
        /// Puts the capture settings kept for the sample's animal type and this camera kind on the
        /// device; false when the local store has none.
        /// </summary>
        private bool ApplySampleParameters()
        {
            // A temporary MeldatroStatus carries the cached camera type so that its IsUEyeCamera
            // check can be reused.
            bool isUEyeCamera = new DataSyncEntities.MeldatroStatus { CameraType = cameraType }.IsUEyeCamera();
            var parameters = ClientSyncData.Instance.ReturnIcdParametersBySubmissionSampleId(SampleId.Value, isUEyeCamera);
            if (parameters == null) return false;

            // Properties is read, changed and then assigned back whole. The two nullable settings
            // overwrite the device's values only when they hold a value.
            var properties = theApi.Properties;
            properties.WaitTimeBeforeMeasuremntInitialSec = parameters.WaitBeforeInitialSec;
            properties.WaitTimeBeforeMeasuremntAfterMoveSec = parameters.WaitAfterMoveSec;
            properties.ManualFocusHeights = parameters.ManualFocusHeightsList();
            properties.IlluminationValue = parameters.IlluminationValue;
            properties.CameraExposureAuto = parameters.CameraExposureAuto;
            if (parameters.CameraExposureValue.HasValue) properties.CameraUEyeExposureValue = parameters.CameraExposureValue.Value;
            properties.CameraUEyeMasterExposureWellSearchValue = parameters.UEyeWellSearchExposure;
            if (parameters.SaveImages.HasValue) properties.SaveImagesLocally = parameters.SaveImages.Value;
            theApi.Properties = properties;
            return true;
        }

        /// <summary>
        /// Keeps one well's focus-stacked image for the sample in the local store.
        /// </summary>
        private void StoreImage(MeldatroData data)
        {
            // A stacked event without an image stores nothing, but the caller still counts it down
            // in stacksPending.
            if (data == null || data.FocusStackedImage == null || data.FocusStackedImage.Image == null) return;

            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                data.FocusStackedImage.Image.Save(stream, ImageFormat.Jpeg);
                bytes = stream.ToArray();
            }

            // Only upload.Data goes to the store; the UploadState itself is used just for its
            // WellPosition. CaptureTime records when the image was stored here.
            var upload = new UploadState
            {
                SampleId = SampleId.Value,
                WellPosition = WellOf(data),
                Data = new DataSyncEntities.MeldatroData
                {
                    SampleId = SampleId,
                    WellPosition = WellOf(data),
                    FocusStackedImage = new DataSyncEntities.MeldatroImage
                    {
                        ImageBytes = bytes,
                        Width = data.FocusStackedImage.Image.Width,
                        Height = data.FocusStackedImage.Image.Height,
                        CameraStepperPosition = data.FocusStackedImage.CameraStepperPosition,
                        CassetteStepperPosition = data.FocusStackedImage.CassetteStepperPosition,
                        IlluminationIntensity = data.FocusStackedImage.IlluminationIntensity,
                        CaptureTime = DateTime.Now
                    },
                    Status = data.Status == null ? null : new DataSyncEntities.MeldatroStatus
                    {
                        CameraType = data.Status.cameraType,
                        LogPath = data.Status.logFilePath,
                        MeldatroSerial = data.Status.meldatroSerial,
                        MicroFirmware = data.Status.microFirmware,
                        PcbVersion = data.Status.pcbVersion,
                        SoftwareVerison = data.Status.softwareVerison,
                        Temperature = data.Status.temperature
                    }
                }
            };

            ClientSyncData.Instance.AddCapturedData(upload.Data);
            // The entry is added at 100 percent because the image is already in the local store;
            // nothing in this class updates the entry afterwards.
            Uploads.Add(new ImageUploadState { WellPosition = upload.WellPosition, IsStackedImage = true, UploadPercentage = 100 });
        }

        /// <summary>
        /// The well a stacked image belongs to: the data's well position, else where the cassette
        /// stood when it was taken.
        /// </summary>
        private static int WellOf(MeldatroData data)
        {
            // A known well position always wins, and the cassette state is read only when it is
            // Unknown. For example, Unknown together with AtWell2 gives Position2.
            if (data.TheWellPosition != MeldatroConstants.WellPositions.Unknown) return (int)data.TheWellPosition;
            switch (data.FocusStackedImage.CassetteState)
            {
                case MeldatroConstants.CassetteStates.Well2:
                case MeldatroConstants.CassetteStates.AtWell2:
                case MeldatroConstants.CassetteStates.InstrumentWell2:
                case MeldatroConstants.CassetteStates.CueWell2:
                    return (int)MeldatroConstants.WellPositions.Position2;
                default:
                    return (int)MeldatroConstants.WellPositions.Position1;
            }
        }

        private void CloseWhenStored()
        {
            lock (stackLock)
            {
                // Both values are checked and measurementFinished is cleared inside one lock, so
                // when the last stack and the completion event overlap, only one of them goes on
                // to close.
                if (!measurementFinished || stacksPending > 0) return;
                measurementFinished = false;
            }
            CloseApi();
        }

        private void CloseApi()
        {
            // This only asks the device to close; the handler stays attached until ApiClosed
            // receives the disconnect event.
            if (theApi != null) theApi.Close();
        }

        private void ApiClosed()
        {
            if (theApi != null)
            {
                theApi.TheMeldatroEventHandler -= theApi_TheMeldatroEventHandler;
                theApi = null;
            }
            // Cleared before the events below are raised, so their handlers can start a new
            // capture straight away.
            IsCapturing = false;

            // A stop requested through Closing raises CleanClose alone, without CaptureFinished or
            // CloseView.
            if (closeRequested)
            {
                if (CleanClose != null) CleanClose(this, EventArgs.Empty);
                return;
            }
            if (CaptureFinished != null) CaptureFinished(this, EventArgs.Empty);
            if (closeWhenFinished && CloseView != null) CloseView(this, EventArgs.Empty);
        }

        protected override void DoDispose(bool disposing)
        {
            // Detaches the handler and drops the device object without calling Close on it.
            if (disposing && theApi != null)
            {
                theApi.TheMeldatroEventHandler -= theApi_TheMeldatroEventHandler;
                theApi = null;
            }
        }
    }
}
