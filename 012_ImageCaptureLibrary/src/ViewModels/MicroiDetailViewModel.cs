/*
 * Drives a Micro-I device through short sessions on a LanviZa API object, to calibrate it or read
 * its system details, and posts those details to a web API. Calibrate and GatherDeviceDetails each
 * set ActionOnReady and CloseAPIFinishedAction, then SetupApi creates a fresh API object and
 * Status. Device events arrive in theApi_TheMeldatroEventHandler, which runs ActionOnReady once
 * the device is ready and routes calibration, status and disconnect events to their handlers. A
 * session ends through CloseApi, and the later ComponentsDisconnected event clears the API and
 * runs CloseAPIFinishedAction. Saving needs a Status from an earlier session and a positive
 * Cysavel ID.
 */
using DataSyncModels = FecpakG2DataSync.Models;
using LanviZa;
using IxvoTra.API;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Net;
using RalreTra.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace ImageCaptureLibrary.ViewModels
{
    /// <summary>
    /// ViewModel for the Micro-I Details, contains some code to interact 
    /// with a Micro-I device
    /// </summary>
    public class MicroiDetailViewModel : RalreTra.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Non-null only while a device session is open. Calibrate and GatherDeviceDetails will not
        /// start a second session while it is set, and CleanupAPI sets it back to null once the
        /// device reports disconnection.
        /// </summary>
        private ILanviZa theApi;
        private string _message;
        private MeldatroStatusExtended _status;
        /// <summary>
        /// Stays zero until the user sets it, and SaveCommandCanExecute treats zero as no ID
        /// entered.
        /// </summary>
        private int _cysavelId;
        /// <summary>
        /// The step to run when the device raises ReadyToReceiveCommands: DoCalibration for a
        /// calibration session, GatherDeviceDetailsComplete for a details session.
        /// </summary>
        private Action ActionOnReady;

        /// <summary>
        /// Message to show to the user, describing what is happening with the Micro-I
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                // The comparison skips PropertyChanged when the same text is set again, so
                // bindings refresh only on a real change.
                if (!string.Equals(Message, value))
                {
                    _message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        /// <summary>
        /// Status for the Current Micro-I
        /// </summary>
        public MeldatroStatusExtended Status
        {
            get { return _status; }
            set
            {
                // object.Equals accepts a null old or new value, so the first assignment and
                // clearing the status both work without a null check.
                if (!object.Equals(value, Status))
                {
                    _status = value;
                    RaisePropertyChanged(() => Status);
                }
            }
        }

        /// <summary>
        /// Cysavel ID for the current Micro-I
        /// </summary>
        public int CysavelId
        {
            get { return _cysavelId; }
            set
            {
                if (value != CysavelId)
                {
                    _cysavelId = value;
                    RaisePropertyChanged(() => CysavelId);
                }
            }
        }

        public MicroiDetailViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// Each RelayCommand is built from an execute delegate only, so each *CommandExecute method
        /// checks its own CanExecute method before acting.
        /// </summary>
        private void SetupCommands()
        {
            CalibrateCommand = new RelayCommand(CalibrateCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);
            SaveCommand = new RelayCommand(SaveCommandExecute);
            DetailsCommand = new RelayCommand(DetailsCommandExecute);
        }

        private RelayCommand _CalibrateCommand;

        public RelayCommand CalibrateCommand
        {
            get { return _CalibrateCommand; }
            set
            {
                _CalibrateCommand = value;
                RaisePropertyChanged(() => CalibrateCommand);
            }
        }

        private bool CalibrateCommandCanExecute()
        {
            return true;
        }

        private void CalibrateCommandExecute()
        {
            // The check always passes, so whether anything happens rests on Calibrate's own guard
            // against an open or closing session.
            if (CalibrateCommandCanExecute())
            {
                Calibrate();
            }
        }

        private RelayCommand _CloseCommand;

        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        private void CloseCommandExecute()
        {
            if (CloseCommandCanExecute())
            {
                Close();
            }
        }

        private RelayCommand _SaveCommand;

        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        private bool SaveCommandCanExecute()
        {
            // Saving needs a positive Cysavel ID. Zero, the default, counts as not entered.
            return CysavelId > 0;
        }

        private void SaveCommandExecute()
        {
            // Example: with CysavelId at 0 the user gets a prompt instead of a save. With 1234,
            // DoSave runs, and it still needs a gathered Status.
            if (SaveCommandCanExecute())
            {
                DoSave();
            }
            else
            {
                MessageBox.Show("Please enter the Cysavel ID from the MICRO-I", "Cysavel ID Required");
            }
        }

        private RelayCommand _DetailsCommand;

        public RelayCommand DetailsCommand
        {
            get { return _DetailsCommand; }
            set
            {
                _DetailsCommand = value;
                RaisePropertyChanged(() => DetailsCommand);
            }
        }

        private bool DetailsCommandCanExecute()
        {
            return true;
        }

        private void DetailsCommandExecute()
        {
            if (DetailsCommandCanExecute())
            {
                GatherDeviceDetails();
            }
        }

        /// <summary>
        /// Method to save the MICRO-I details in the database
        /// </summary>
        public void DoSave()
        {
            // Only SetupApi creates Status, so a save is possible only after this view model has
            // started a calibration or details session.
            if (Status == null)
            {
                MessageBox.Show("Please gather the MICRO-I details before saving", "MICRO-I Details Required");
                return;
            }
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += SaveDetails_wc_UploadStringCompleted;
            // The entered ID is copied onto Status just before serializing, so the posted JSON
            // carries the current value from the form.
            Status.CysavelId = CysavelId;
            // The upload is asynchronous. DoSave returns before the server answers, and the
            // outcome is reported in SaveDetails_wc_UploadStringCompleted.
            wc.UploadStringAsync(WebFactory.BuildUri("api/ICD/SaveAquiredMicroIDetails/"), JsonConvert.SerializeObject(Status));
        }

        void SaveDetails_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var webclient = sender as WebClient;
            if (webclient != null)
            {
                // Detaching the handler stops the web client's event from holding a reference to
                // this view model after the upload.
                webclient.UploadStringCompleted -= SaveDetails_wc_UploadStringCompleted;
            }
            if (e.Error != null)
            {
                // On failure the error goes to the shared web error helper first, then the user
                // gets a short not-saved notice.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
                MessageBox.Show("MICRO-I Details could not be saved", "MICRO-I Details Not Saved");
                return;
            }
            MessageBox.Show("MICRO-I Details Saved", "MICRO-I Details Saved");
        }

        public void Closing()
        {
            Close();
        }

        private void Close()
        {
            // Replaces whatever finish action a session set. After the device disconnects, the
            // view is told to close instead of showing the shutdown message. With no open session,
            // CloseApi runs this action straight away.
            CloseAPIFinishedAction = TriggerCloseView;
            CloseApi();
        }

        private void TriggerCloseView()
        {
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
        }

        public event EventHandler CloseView;

        /// <summary>
        /// Start calibration of Micro-I
        /// </summary>
        private void Calibrate()
        {
            // Only one session at a time: a call while the API exists, or while it is still
            // closing, is ignored.
            if (theApi != null || IsClosingApi)
            {
                return;
            }
            Message = "Calibrating the MICRO-I";
            // Both actions must be in place before SetupApi, because the ready and disconnect
            // events that run them come from the new API.
            ActionOnReady = DoCalibration;
            CloseAPIFinishedAction = CloseApiComplete;
            SetupApi();
        }

        /// <summary>
        /// Actual calibration method, get mirco-i settings from web, then set those on the 
        /// api and calibrate.
        /// </summary>
        private void DoCalibration()
        {
            // The API may have been closed between the ready event and this call. In that case no
            // settings are fetched.
            if (theApi != null)
            {
                var wc = FecpakG2DataSync.Helpers.WebFactory.ReturnWebClient();
                wc.DownloadStringCompleted += CalibrationSettings_DownloadStringCompleted;

                wc.DownloadStringAsync(FecpakG2DataSync.Helpers.WebFactory.BuildUri("api/ICD/UeyeCalibrationSettings"));
            }
        }

        private void CalibrationSettings_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadStringCompleted -= CalibrationSettings_DownloadStringCompleted;
                wc = null;
            }
            // The session can end while the download is in flight. Once CleanupAPI has run there
            // is no device left to configure, so the settings are dropped.
            if (theApi == null)
            {
                return;
            }
            if (e.Error == null)
            {
                MicroICalibrationParameter parameter = JsonConvert.DeserializeObject<MicroICalibrationParameter>(e.Result);
                // The five calibration settings from the downloaded JSON are copied onto the API
                // before CalibrateSystem starts. The calibration result arrives later as a
                // CalibrateDone event, handled by CalibrationComplete.
                if (parameter != null)
                {
                    theApi.Properties.CameraUEyeCalibrationSearchHeightStart = parameter.CameraUEyeCalibrationSearchHeightStart;
                    theApi.Properties.CameraUEyeCalibrationSearchHeightEnd = parameter.CameraUEyeCalibrationSearchHeightEnd;
                    theApi.Properties.CameraUEyeCalibrationIlluminationLed = parameter.CameraUEyeCalibrationIlluminationLed;
                    theApi.Properties.CameraUEyeCalibrationMasterGain = parameter.CameraUEyeCalibrationMasterGain;
                    theApi.Properties.CameraUEyeCalibrationExposure = parameter.CameraUEyeCalibrationExposure;
                    theApi.CalibrateSystem();
                    return;
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            // Reached both on a web error and when the response deserializes to null.
            Message = "Could not load MICRO-I Calibration Settings";
        }

        private void CalibrationComplete(MeldatroEventArgs args)
        {
            // Anything other than an explicit true counts as failure, including missing args, a
            // missing result or a null flag.
            if (args == null || args.CalibrationResult == null || args.CalibrationResult.CalibrationSuccessful != true)
            {
                Message = "Calibration failed, please try again";
                CloseApi();
            }
            else
            {
                // Example: PositionCameraTop 240 gives "Calibration successful, camera top
                // position found at: 240", then a line break and "Accept Calibration?".
                string result = string.Format("Calibration successful, camera top position found at: {0}{1}",
                                              args.CalibrationResult.PositionCameraTop,
                                              Environment.NewLine);
                result += "Accept Calibration?";

                MessageBoxResult accepted = MessageBox.Show(result, "Accept Calibration", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (accepted == MessageBoxResult.Yes)
                {
                    // Accepting does not close the session here. The device answers with
                    // UpdateMicroConfigAndSaveToEeprom, and CalibrationStored then closes the
                    // session. IsAutoCalibrated is set on the Status that a later save posts.
                    AcceptCalibration();
                    Status.IsAutoCalibrated = true;
                }
                else
                {
                    CloseApi();
                }
            }
        }

        /// <summary>
        /// Runs once a close finishes: CloseApiComplete after a calibration or details session,
        /// TriggerCloseView when the view itself is closing.
        /// </summary>
        private Action CloseAPIFinishedAction;

        /// <summary>
        /// True from CloseApi's call to theApi.Close until CloseApiFinished ends. Meanwhile new
        /// sessions are refused, and CloseApi leaves the finish action to CloseApiFinished.
        /// </summary>
        private bool IsClosingApi = false;

        private void AcceptCalibration()
        {
            if (theApi != null)
            {
                theApi.AcceptCalibration();
            }
        }

        private void CalibrationStored()
        {
            Message = "Calibration stored on MICRO-I";
            CloseApi();
        }

        private void RejectCalibration()
        {
            CloseApi();
        }

        /// <summary>
        /// Method to gather the system infomation from the MICRO-I
        /// </summary>
        private void GatherDeviceDetails()
        {
            if (theApi != null || IsClosingApi)
            {
                return;
            }
            Message = "Gathering MICRO-I Details";
            // Gathering sends no device command. The session opens, any Status events received
            // while it is open fill Status, and the ready event runs GatherDeviceDetailsComplete,
            // which closes the session again.
            ActionOnReady = GatherDeviceDetailsComplete;
            CloseAPIFinishedAction = CloseApiComplete;
            SetupApi();
        }

        private void GatherDeviceDetailsComplete()
        {
            Message = "Gathering MICRO-I Details Complete";
            CloseApi();
        }

        private void CloseApiComplete()
        {
            Message = "MICRO-I Shutdown Complete";
        }

        /// <summary>
        /// Get the API setup
        /// </summary>
        private void SetupApi()
        {
            // Drops any previous API object and its event subscription before a new one is made,
            // so old events can no longer reach this view model.
            CleanupAPI();
            // A fresh Status for each session keeps details from an earlier session out of this
            // one.
            Status = new MeldatroStatusExtended();
            theApi = new IxvoTra.API.LanviZa();
            theApi.TheMeldatroEventHandler += theApi_TheMeldatroEventHandler;
            // Fixed settings applied to every new API object before any command is sent.
            theApi.Properties.ManualFocusHeights = new List<int>() { 200, 250, 300, 350 };
            theApi.Properties.CameraUEyeMasterExposureWellSearchValue = 50;
            theApi.Properties.CameraUEyeExposureValue = 9;

        }

        private void CleanupAPI()
        {
            if (theApi != null)
            {
                theApi.TheMeldatroEventHandler -= theApi_TheMeldatroEventHandler;
                theApi = null;
            }
        }

        private void RequestCassette()
        {
            Message = "Please Insert Cassette";
        }

        private void CassetteDetected()
        {
            Message = "Cassette Detected - Running Calibration";
        }

        private void ReceivedStatus(MeldatroEventArgs args)
        {
            // Events with no status payload are ignored. Fields are copied one by one onto the
            // existing Status instead of replacing it, so properties not in the payload, such as
            // CysavelId and IsAutoCalibrated, keep their values.
            if (args == null || args.Status == null)
            {
                return;
            }

            if (Status != null)
            {
                Status.CameraType = args.Status.cameraType;
                Status.CurrentLogPath = args.Status.logFilePath;
                Status.MeldatroSerial = args.Status.meldatroSerial;
                Status.MicroFirmware = args.Status.microFirmware;
                Status.PcbVersion = args.Status.pcbVersion;
                Status.SoftwareVerison = args.Status.softwareVerison;
                Status.Temperature = args.Status.temperature;
            }
        }

        private void Abort()
        {
            if (theApi != null)
            {
                theApi.AbortTakeMeasurement();
            }
        }

        /// <summary>
        /// The chain is: an abort finishes, the cassette is ejected, and EjectFinished closes the
        /// session.
        /// </summary>
        private void AbortFinished()
        {
            Eject();
        }

        private void Eject()
        {
            if (theApi != null)
            {
                theApi.EjectCassette();
            }
        }

        private void EjectFinished()
        {
            CloseApi();
        }

        private void CloseApi()
        {
            // With an open API the close is asynchronous. The flag is set here, and the device's
            // ComponentsDisconnected event later runs CloseApiFinished.
            if (theApi != null)
            {
                IsClosingApi = true;
                Message = "Closing down MICRO-I";
                theApi.Close();
            }
            else
            {
                // With no API, the finish action runs immediately, unless a close is still in
                // progress; then CloseApiFinished runs it.
                if (!IsClosingApi && CloseAPIFinishedAction != null)
                {
                    CloseAPIFinishedAction();
                }
            }
        }

        private void CloseApiFinished()
        {
            // The API is cleared before the finish action runs and the flag is reset last. The
            // action therefore sees no open session, and Calibrate and GatherDeviceDetails still
            // refuse to start until it returns.
            CleanupAPI();
            if (CloseAPIFinishedAction != null)
            {
                CloseAPIFinishedAction();
            }
            IsClosingApi = false;
        }

        private void theApi_TheMeldatroEventHandler(object sender, MeldatroEventArgs args)
        {
            // Event types not listed fall through to default and are ignored.
            switch (args.EventType)
            {
                case MeldatroConstants.EventTypes.AbortedTakeMeasurementCommand:
                    AbortFinished();
                    break;
                case MeldatroConstants.EventTypes.CalibrateDone:
                    this.CalibrationComplete(args);
                    break;
                case MeldatroConstants.EventTypes.DetectedCassette:
                    this.CassetteDetected();
                    break;
                // Disconnection is how the device confirms theApi.Close, completing the close that
                // CloseApi started.
                case MeldatroConstants.EventTypes.ComponentsDisconnected:
                    this.CloseApiFinished();
                    break;
                case MeldatroConstants.EventTypes.UpdateMicroConfigAndSaveToEeprom:
                    this.CalibrationStored();
                    break;
                case MeldatroConstants.EventTypes.Status:
                    ReceivedStatus(args);
                    break;
                case MeldatroConstants.EventTypes.ReadyToReceiveCommands:
                    if (ActionOnReady != null)
                    {
                        ActionOnReady();
                    }
                    break;
                case MeldatroConstants.EventTypes.CassetteResetToStart:
                    RequestCassette();
                    break;
                default:
                    break;
            }
        }

        #region disposing

        protected override void DoDispose(bool disposing)
        {

        }

        #endregion
    }
}
