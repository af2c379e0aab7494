/*
 * Drives a capture-and-submit workflow by switching between sync, sample selection, submission
 * form and image capture panels through the Show* flags, reacting to events from the three child
 * view models it creates. ClientSyncData.Instance is shared state: it supplies the pending counts,
 * runs the download and full sync tasks, and raises progress messages. Each sync task's
 * continuation is posted back to the application dispatcher. ViewLoaded must follow construction,
 * because it starts the 10-second connection timer and chooses the first panel. Closing goes
 * through ClosingChecks, which confirms with the user and may wait for capture to end before
 * DoCloseView unhooks events, disposes the children and raises CloseView. The captureFinished and
 * submissionFinished flags together decide when a sample is done and the workflow returns to the
 * sync or selection state.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FecpakG2DataSync.Sync;
using LanviZa.Client;
using IxvoTra.Helpers;
using System.Deployment.Application;
using ImageCaptureLibrary.Views;
using RalreTra;
using RalreTra.ViewModels;
using FecpakG2DataSync.Helpers;
using System.Windows.Threading;
using System.Windows;
using ObvoTia.Helpers;

namespace ImageCaptureLibrary.ViewModels
{
    public class CaptureProcessorViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised in CaptureVm_CaptureFinished before SubmissionVm.HasChanges is read, so any edit
        /// a handler commits is counted in that check.
        /// </summary>
        public event EventHandler CommitFocusedField;

        public bool StaffLoggedIn = false;
        
        /// <summary>
        /// Set by the CaptureFinished event, or by selecting a sample that needs no images; cleared
        /// in GotoStateDependingOnConnection.
        /// </summary>
        private bool captureFinished = false;
        /// <summary>
        /// Set when the submission is saved (TestSubmissionAdded) or when the selected sample is
        /// not temporary; cleared together with captureFinished.
        /// </summary>
        private bool submissionFinished = false;

        #region EnvironmentCheckup

        /// <summary>
        /// Created by RunConnectionChecker and stopped and set to null by StopConnectionChecker, so
        /// at most one timer is live at a time.
        /// </summary>
        private DispatcherTimer connectionCheckTimer;

        private bool _isConnectedToInternet = false;
        /// <summary>
        /// Refreshed on each timer tick, but a change does not switch panels by itself;
        /// GotoStateDependingOnConnection reads it only at the moment of each transition.
        /// </summary>
        public bool IsConnectedToInternet
        {
            get { return _isConnectedToInternet; }
            private set
            {
                if (value != IsConnectedToInternet)
                {
                    _isConnectedToInternet = value;
                    RaisePropertyChanged(() => IsConnectedToInternet);
                }
            }
        }

        private bool _showContinue = false;
        /// <summary>
        /// True when ClientSyncData reports that no sync is required; recomputed after the download
        /// sync and whenever the sync panel is entered.
        /// </summary>
        public bool ShowContinue
        {
            get { return _showContinue; }
            private set
            {
                if (value != ShowContinue)
                {
                    _showContinue = value;
                    RaisePropertyChanged(() => ShowContinue);
                }
            }
        }

        #endregion EnvironmentCheckup
        #region View Models

        /// <summary>
        /// Created in the constructor and set to null in DoCloseView after being disposed.
        /// </summary>
        private ImageCaptureViewModel captureVm;
        public ImageCaptureViewModel CaptureVm
        {
            get { return captureVm; }
            set
            {
                captureVm = value;
                RaisePropertyChanged(() => CaptureVm);
            }
        }

        private ClientTestSubmissionViewModel submissionVm;
        public ClientTestSubmissionViewModel SubmissionVm
        {
            get { return submissionVm; }
            set
            {
                submissionVm = value;
                RaisePropertyChanged(() => SubmissionVm);
            }
        }

        private SelectSubmissionViewModel selectSubmissionVm;
        public SelectSubmissionViewModel SelectSubmissionVm
        {
            get { return selectSubmissionVm; }
            set
            {
                selectSubmissionVm = value;
                RaisePropertyChanged(() => SelectSubmissionVm);
            }
        }

        #endregion View Models
        #region Forms

        private bool showSync = false;
        /// <summary>
        /// The four Show* panel flags are set as a group by each transition method, which clears
        /// the others before setting the one it wants.
        /// </summary>
        public bool ShowSync
        {
            get { return showSync; }
            set
            {
                if (!Equals(showSync, value))
                {
                    showSync = value;
                    RaisePropertyChanged(() => ShowSync);
                }
            }
        }

        private bool showSelectSubmission = false;
        public bool ShowSelectSubmission
        {
            get { return showSelectSubmission; }
            set
            {
                if (!Equals(showSelectSubmission, value))
                {
                    showSelectSubmission = value;
                    RaisePropertyChanged(() => ShowSelectSubmission);
                    // Reloads the list only on a false-to-true change, because of the Equals
                    // guard, so each time the panel opens it reflects submissions added, completed
                    // or deleted since it was last shown.
                    if (ShowSelectSubmission) SelectSubmissionVm.LoadSamples();
                }
            }
        }

        private bool showSubmissionForm = false;
        public bool ShowSubmissionForm
        {
            get { return showSubmissionForm; }
            set
            {
                if (!Equals(showSubmissionForm, value))
                {
                    showSubmissionForm = value;
                    RaisePropertyChanged(() => ShowSubmissionForm);
                    // ShowCaptureOrSubmission and ShowCaptureAndSubmission are computed from
                    // ShowCapture and ShowSubmissionForm, so both setters must raise change
                    // notifications for them too.
                    RaisePropertyChanged(()=>ShowCaptureOrSubmission);
                    RaisePropertyChanged(()=>ShowCaptureAndSubmission);
                }
            }
        }

        private bool showCapture = false;
        public bool ShowCapture
        {
            get { return showCapture; }
            set
            {
                if (!Equals(showCapture, value))
                {
                    showCapture = value;
                    RaisePropertyChanged(() => ShowCapture);
                    RaisePropertyChanged(()=>ShowCaptureOrSubmission);
                    RaisePropertyChanged(()=>ShowCaptureAndSubmission);
                }
            }
        }

        /// <summary>
        /// Gates the checks in SubFormComplete. The And form is true when capture and the form are
        /// open side by side, for example after StartingCapture creates a new sample, or after
        /// picking a sample that still requires images.
        /// </summary>
        public bool ShowCaptureOrSubmission { get { return ShowCapture || ShowSubmissionForm; } }
        public bool ShowCaptureAndSubmission { get { return ShowCapture && ShowSubmissionForm; } }

        #endregion Forms
        #region Commands
        private void SetupCommands()
        {
            AboutCommand = new RelayCommand(AboutCommandExecute);
            SyncCommand = new RelayCommand(SyncCommandExecute);
            ContinueCommand = new RelayCommand(ContinueCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);
            LoginToWebCommand = new RelayCommand(LoginToWebCommandExecute);
            SetupCommand(() => HomePageCommand, HomePageCommandExecute);
        }

        private RelayCommand _LoginToWebCommand;
        public RelayCommand LoginToWebCommand
        {
            get { return _LoginToWebCommand; }
            set
            {
                _LoginToWebCommand = value;
                RaisePropertyChanged(() => LoginToWebCommand);
            }
        }

        /// <summary>
        /// The CanExecute methods are not passed to RelayCommand; they are checked only inside the
        /// matching Execute methods.
        /// </summary>
        private bool LoginToWebCommandCanExecute()
        {
            return true;
        }

        static string _SubmissionLink = "https://legacy.submissions.example/Home/Entry";
        public static string SubmissionLink { get { return _SubmissionLink; } }

        private void LoginToWebCommandExecute()
        {
            if (LoginToWebCommandCanExecute())
            {
                // On the .NET Framework, Process.Start with a URL hands it to the shell, which
                // opens it in the default handler.
                Process.Start(SubmissionLink);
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
                // Shares the path used when the window itself closes, so the command also gets the
                // confirmation prompt and the capture-in-progress handling.
                ClosingChecks();
            }
        }


        private RelayCommand _SyncCommand;
        public RelayCommand SyncCommand
        {
            get { return _SyncCommand; }
            set
            {
                _SyncCommand = value;
                RaisePropertyChanged(() => SyncCommand);
            }
        }

        private bool SyncCommandCanExecute()
        {
            return true;
        }

        private bool _isSyncing = false;
        /// <summary>
        /// True while a download sync or a full sync runs. It is cleared in the dispatcher
        /// continuation, when the low-battery prompt is declined, or in the catch block of Sync.
        /// </summary>
        public bool IsSyncing { get { return _isSyncing; } set { if (value != IsSyncing) { _isSyncing = value; RaisePropertyChanged(() => IsSyncing); } } }

        private void SyncCommandExecute()
        {
            if (SyncCommandCanExecute())
            {
                Console.Write("Call to Sync");
                Sync();
            }
        }
        private RelayCommand _ContinueCommand;
        public RelayCommand ContinueCommand
        {
            get { return _ContinueCommand; }
            set
            {
                _ContinueCommand = value;
                RaisePropertyChanged(() => ContinueCommand);
            }
        }

        private bool ContinueCommandCanExecute()
        {
            return true;
        }

        private void ContinueCommandExecute()
        {
            // If any submissions still require photos, the user picks one from the selection list.
            // Otherwise a fresh capture starts, and its submission is created later in
            // CaptureVm_StartingCapture.
            if (ClientSyncData.Instance.ReturnTestSubmissionsRequiringPhotos().Any())
            {
                ShowSync = false;
                ShowCapture = false;
                ShowSubmissionForm = false;
                ShowSelectSubmission = true;
            }
            else
            {
                // Clears any previous sample, so that CaptureVm_StartingCapture finds no SampleId
                // and creates a new test submission.
                CaptureVm.SetupSampleId(null);
                ShowSync = false;
                ShowSelectSubmission = false;
                ShowSubmissionForm = false;
                ShowCapture = true;
            }
        }

        public RelayCommand HomePageCommand { get; set; }
        private void HomePageCommandExecute()
        {
            // Home is ignored during a capture. Because of this, the capturing branch of
            // SubFormComplete is reached only from ClosingChecks.
            if (CaptureVm.IsCapturing) return;

            if (SubFormComplete()) GotoStateDependingOnConnection();
        }

        private RelayCommand _AboutCommand;
        public RelayCommand AboutCommand
        {
            get { return _AboutCommand; }
            set
            {
                _AboutCommand = value;
                RaisePropertyChanged(() => AboutCommand);
            }
        }

        private bool AboutCommandCanExecute()
        {
            return true;
        }

        private void AboutCommandExecute()
        {
            var wnd = new RalreTra.Help.AboutWindow();
            // ShowDialog blocks until the About window is closed.
            wnd.ShowDialog();
        }
        #endregion Commands
        #region Sync

        #region App

        private string _syncMessage;
        public string SyncMessage
        {
            get { return _syncMessage; }
            set
            {
                if (!string.Equals(value, SyncMessage))
                {
                    _syncMessage = value;
                    RaisePropertyChanged(() => SyncMessage);
                }
            }
        }


        /// <summary>
        /// Overall progress from MessageRaised. A value is replaced only when the event carries it,
        /// so an event with only a message keeps the previous step counts.
        /// </summary>
        private int _numSteps = 0;
        public int NumSteps
        {
            get { return _numSteps; }
            set
            {
                if (!Equals(value, NumSteps))
                {
                    _numSteps = value;
                    RaisePropertyChanged(() => NumSteps);
                }
            }
        }

        private int _stepsComplete = 0;
        public int StepsComplete
        {
            get { return _stepsComplete; }
            set
            {
                if (!Equals(value, StepsComplete))
                {
                    _stepsComplete = value;
                    RaisePropertyChanged(() => StepsComplete);
                }
            }
        }


        private string _subSyncMessage;
        public string SubSyncMessage
        {
            get { return _subSyncMessage; }
            set
            {
                if (!string.Equals(value, SubSyncMessage))
                {
                    _subSyncMessage = value;
                    RaisePropertyChanged(() => SubSyncMessage);
                    RaisePropertyChanged(() => ShowSubProgress);
                }
            }
        }


        /// <summary>
        /// Null means the total is unknown; ClientSyncData_SubStep turns a reported total of 0 into
        /// null.
        /// </summary>
        private int? _subNumSteps = null;
        public int? SubNumSteps
        {
            get { return _subNumSteps; }
            set
            {
                if (!Equals(value, SubNumSteps))
                {
                    _subNumSteps = value;
                    RaisePropertyChanged(() => SubNumSteps);
                    RaisePropertyChanged(() => ShowSubProgress);
                }
            }
        }

        private int? _subStepsComplete = null;
        public int? SubStepsComplete
        {
            get { return _subStepsComplete; }
            set
            {
                if (!Equals(value, SubStepsComplete))
                {
                    _subStepsComplete = value;
                    RaisePropertyChanged(() => SubStepsComplete);
                    RaisePropertyChanged(() => ShowSubProgress);
                }
            }
        }

        public bool ShowSubProgress
        {
            // Example: a blank message with 2 of 5 steps shows the bar; a blank message with 0
            // complete and a null total hides it.
            get
            {
                //if there is a message show the sub progress
                if (!string.IsNullOrWhiteSpace(SubSyncMessage)) return true;

                //if we have both the steps complete and the number of steps show the sub progress
                if (SubStepsComplete.HasValue && SubNumSteps.HasValue) return true;

                return false;
            }
        }
        /// <summary>
        /// Number of submissions still requiring photos. Together with SubmissionsToSync, it is
        /// refreshed only in RefreshSyncStats and used for the close prompt.
        /// </summary>
        private int _submissionsToComplete = 0;
        public int SubmissionsToComplete
        {
            get { return _submissionsToComplete; }
            set
            {
                if (!Equals(value, SubmissionsToComplete))
                {
                    _submissionsToComplete = value;
                    RaisePropertyChanged(() => SubmissionsToComplete);
                }
            }
        }

        private int _submissionsToSync = 0;
        public int SubmissionsToSync
        {
            get { return _submissionsToSync; }
            set
            {
                if (!Equals(value, SubmissionsToSync))
                {
                    _submissionsToSync = value;
                    RaisePropertyChanged(() => SubmissionsToSync);
                }
            }
        }

        private DateTime? _lastSyncDate = null;
        public DateTime? LastSyncDate
        {
            get { return _lastSyncDate; }
            set
            {
                if (!Equals(value, LastSyncDate))
                {
                    _lastSyncDate = value;
                    RaisePropertyChanged(() => LastSyncDate);
                }
            }
        }

        #endregion App
        #endregion Sync
        #region Events

        /// <summary>
        /// Raised by DoCloseView through BeginInvoke, after the child view models have been
        /// disposed.
        /// </summary>
        public event EventHandler CloseView;

        #endregion Events
        #region Methods

        /// <summary>
        /// Only the Sync and About commands are released here; the child view models are disposed
        /// in DoCloseView.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (SyncCommand != null)
                {
                    SyncCommand.Dispose();
                    SyncCommand = null;
                }
                if (AboutCommand != null)
                {
                    AboutCommand.Dispose();
                    AboutCommand = null;
                }
            }
        }

        #endregion Methods

        public CaptureProcessorViewModel()
        {
            // The child view models must exist before HookupEvents subscribes to their events.
            // RefreshSyncStats then fills in the counts before the view loads.
            SelectSubmissionVm = new SelectSubmissionViewModel(true);
            SubmissionVm = new ClientTestSubmissionViewModel();
            CaptureVm = new ImageCaptureViewModel(false, null, false, true);
            CaptureVm.HideAboutAndClose = true;

            SetupCommands();

            HookupEvents();

            RefreshSyncStats();
        }

        /// <summary>
        /// Runs the connection checker, which picks the first panel through
        /// GotoStateDependingOnConnection, and then starts a download sync if a connection is
        /// available.
        /// </summary>
        public void ViewLoaded()
        {
            CheckNothingToSyncOrComplete();

            RunConnectionChecker();

            if (ObvoTia.Helpers.ConnectionChecker.IsConnectedToInternet())
            {
                IsSyncing = true;
                var syncTask = ClientSyncData.Instance.RunDownloadSync();

                if (syncTask != null)
                {
                    // The download task may complete on any thread, so the property setters,
                    // MessageBox and RefreshClientAnimalTypes are marshalled to the application
                    // dispatcher.
                    syncTask.ContinueWith((ta) =>
                    {
                        Action act = () =>
                        {
                            IsSyncing = false;

                            if (ta.IsFaulted)
                            {
                                RalreTra.ErrorLogger.ErrorLogHelper.LogError(ta.Exception, false, "Error Syncing");
                                MessageBox.Show("Error Synchronizing data, please try again later.");
                            }
                            else
                            {
                                // Runs only after a successful download, because that is the case
                                // that may have brought in new animal types for the capture view.
                                CaptureVm.RefreshClientAnimalTypes();
                            }

                            RefreshSyncStats();

                            // Recomputes whether Continue can be offered now that the download has
                            // finished.
                            UpdateShowContinue();
                        };

                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(act);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The result is always true. Choosing No in the prompt only skips DoCloseView.
        /// </summary>
        public bool ViewClosing()
        {
            ClosingChecks();
            return true;
        }

        private void ClosingChecks()
        {
            // Counts are refreshed first so the prompt shows current numbers. Example: 1 to
            // complete and 3 to sync gives "There is 1 Submission to complete" and "There are 3
            // Submissions to synchronize".
            RefreshSyncStats();

            var closeString = new StringBuilder();
            closeString.AppendLine("Are you sure you want to close?");
            if (SubmissionsToComplete > 0 || SubmissionsToSync > 0)
            {
                if (SubmissionsToComplete > 0)
                    closeString.AppendLine(string.Format("There {0} {1} Submission{2} to complete", SubmissionsToComplete == 1 ? "is" : "are", SubmissionsToComplete, SubmissionsToComplete == 1 ? "" : "s"));
                if (SubmissionsToSync > 0)
                    closeString.AppendLine(string.Format("There {0} {1} Submission{2} to synchronize", SubmissionsToSync == 1 ? "is" : "are", SubmissionsToSync, SubmissionsToSync == 1 ? "" : "s"));

                closeString.AppendLine("You will not receive results until your submissions are complete & synchronized");
            }

            // Declining stops here and leaves every panel and subscription as it was.
            if (!ConfirmClose(closeString.ToString())) return;

            // SubFormComplete may return false, either because it started a deferred close through
            // CleanClose or because it asked the user to save the form.
            if (SubFormComplete())
            {
                DoCloseView();
            }
        }

        /// <summary>
        /// Asks the user to confirm closing; false when the answer is No.
        /// </summary>
        protected virtual bool ConfirmClose(string text)
        {
            // Any answer other than No counts as confirmation; with YesNo buttons, that means Yes.
            // The method is virtual, so a subclass can replace the dialog.
            return MessageBox.Show(text, "Confirm Close", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.No;
        }

        protected virtual void ShowMessage(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }

        /// <summary>
        /// Returns true when neither capture nor the form is shown. During a capture it asks
        /// CaptureVm to close and returns false; CaptureVm_CleanClose then calls DoCloseView
        /// directly, without going through the rest of ClosingChecks.
        /// </summary>
        private bool SubFormComplete()
        {
            if (ShowCaptureOrSubmission)
            {
                if (CaptureVm.IsCapturing)
                {
                    // Any earlier subscription is removed first, so repeated attempts during one
                    // capture leave a single handler; UnhookEvents removes it.
                    CaptureVm.CleanClose -= CaptureVm_CleanClose;
                    CaptureVm.CleanClose += CaptureVm_CleanClose;
                    CaptureVm.Closing();
                    return false;
                }

                // A temporary submission, with capture hidden and finished, means the images exist
                // but the form has not been saved, so leaving is blocked until it is.
                if (SubmissionVm.TestSubmission != null && SubmissionVm.TestSubmission.IsTemp && !ShowCapture && captureFinished)
                {
                    ShowMessage("Please complete and save your submission form", "Complete Submission Form");
                    return false;
                }
            }

            return true;
        }

        private void HookupEvents()
        {
            SelectSubmissionVm.OpenSubmissionForm += selectSubmissionVm_OpenSubmissionForm;
            SelectSubmissionVm.SampleSelectedForImages += SelectSubmissionVm_SampleSelectedForImages;
            selectSubmissionVm.SubmissionDeleted += SelectSubmissionVm_SubmissionDeleted;

            SubmissionVm.TestSubmissionAdded += submissionVm_TestSubmissionAdded;
            SubmissionVm.Close += submissionVm_Close;

            CaptureVm.CloseView += CaptureVm_CloseView;
            CaptureVm.CaptureFinished += CaptureVm_CaptureFinished;
            CaptureVm.StartingCapture += CaptureVm_StartingCapture;

            ClientSyncData.Instance.MessageRaised += ClientSyncData_MessageRaised;
            ClientSyncData.Instance.SubStep += ClientSyncData_SubStep;
        }

        /// <summary>
        /// Sub-step progress from the sync. A total of 0 becomes null so that ShowSubProgress does
        /// not treat it as a known total. The same event args object is changed in place, so later
        /// handlers see null too.
        /// </summary>
        private void ClientSyncData_SubStep(object sender, MessageEventArgs e)
        {
            Action act = () =>
            {
                SubSyncMessage = e.Message;
                if (e.NumberOfSteps == 0) e.NumberOfSteps = null;
                SubNumSteps = e.NumberOfSteps;
                SubStepsComplete = e.StepsComplete;
            };

            // Invoke runs the action synchronously on the dispatcher of the thread that raised the
            // event.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(act);
        }

        private void ClientSyncData_MessageRaised(object sender, MessageEventArgs e)
        {
            Action act = () =>
            {
                // A null message leaves the previous SyncMessage showing.
                if (e.Message != null) SyncMessage = e.Message;
                if (e.NumberOfSteps.HasValue) NumSteps = e.NumberOfSteps.Value;
                if (e.StepsComplete.HasValue) StepsComplete = e.StepsComplete.Value;
            };

            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(act);
        }

        /// <summary>
        /// Mirrors HookupEvents and also removes CleanClose. ClientSyncData.Instance outlives this
        /// view model, so without unsubscribing it would keep referencing and calling into a closed
        /// instance.
        /// </summary>
        private void UnhookEvents()
        {
            SelectSubmissionVm.OpenSubmissionForm -= selectSubmissionVm_OpenSubmissionForm;
            SelectSubmissionVm.SampleSelectedForImages -= SelectSubmissionVm_SampleSelectedForImages;
            SelectSubmissionVm.SubmissionDeleted -= SelectSubmissionVm_SubmissionDeleted;

            SubmissionVm.TestSubmissionAdded -= submissionVm_TestSubmissionAdded;
            SubmissionVm.Close -= submissionVm_Close;

            CaptureVm.CloseView -= CaptureVm_CloseView;
            CaptureVm.CaptureFinished -= CaptureVm_CaptureFinished;
            CaptureVm.StartingCapture -= CaptureVm_StartingCapture;
            CaptureVm.CleanClose -= CaptureVm_CleanClose;

            ClientSyncData.Instance.MessageRaised -= ClientSyncData_MessageRaised;
            ClientSyncData.Instance.SubStep -= ClientSyncData_SubStep;
        }

        void DoCloseView()
        {
            // The timer is stopped and handlers are removed before the children are disposed, so
            // no tick or event runs against a disposed or null child.
            StopConnectionChecker();

            UnhookEvents();

            if (CaptureVm != null)
            {
                CaptureVm.Dispose();
                CaptureVm = null;
            }

            if (SubmissionVm != null)
            {
                SubmissionVm.Dispose();
                SubmissionVm = null;
            }

            if (SelectSubmissionVm != null)
            {
                SelectSubmissionVm.Dispose();
                SelectSubmissionVm = null;
            }

            if (CloseView != null)
            {
                Action act = () => { CloseView(this, EventArgs.Empty); };
                // BeginInvoke posts CloseView to run after the current call stack, including any
                // event handler that led here, has returned.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(act);
            }
        }

        private void CaptureVm_CleanClose(object sender, EventArgs e)
        {
            this.DoCloseView();
        }

        private void CaptureVm_StartingCapture(object sender, EventArgs e)
        {
            // With no sample yet, a new test submission is created for the selected animal type.
            // Capture is bound to its sample id and the form opens beside the capture view.
            if (!captureVm.SampleId.HasValue)
            {
                SubmissionVm.NewTestSubmission(CaptureVm.SelectedAnimalType.AnimalTypeId);
                captureVm.SetupSampleId(SubmissionVm.TestSubmission.SubmissionSampleId);

                ShowSubmissionForm = true;
            }
        }

        private void CaptureVm_CaptureFinished(object sender, EventArgs e)
        {
            // The workflow leaves only when the submission is also finished and has no unsaved
            // changes; otherwise the form stays open for the user to save it.
            ShowCapture = false;
            CaptureVm.Reset();
            captureFinished = true;

            if (CommitFocusedField != null) CommitFocusedField(this, EventArgs.Empty);

            if (captureFinished && submissionFinished && !SubmissionVm.HasChanges) GotoStateDependingOnConnection();
        }

        /// <summary>
        /// Closing the capture view returns to the sample list rather than closing the window.
        /// </summary>
        private void CaptureVm_CloseView(object sender, EventArgs e)
        {
            ShowCapture = false;
            ShowSelectSubmission = true;
        }

        private void SelectSubmissionVm_SubmissionDeleted(object sender, EventArgs e)
        {
            RefreshSyncStats();
        }

        private void SelectSubmissionVm_SampleSelectedForImages(object sender, EventArgs e)
        {
            // A saved sample that already has captures has its submission data cleaned up by id
            // before it is shown again.
            if (!SelectSubmissionVm.SelectedSample.IsTemp && SelectSubmissionVm.SelectedSample.CaptureCount > 0)
            {
                ClientSyncData.Instance.CleanupSubmissionData((int)SelectSubmissionVm.SelectedSample.SampleID);
            }
            ShowSelectSubmission = false;

            // A sample that needs no images counts as capture-finished immediately, so only saving
            // the form is left.
            if (SelectSubmissionVm.SelectedSample.RequiresImages)
            {
                CaptureVm.SetupSampleId(SelectSubmissionVm.SelectedSample.SampleID);
            }
            else
            {
                captureFinished = true;
            }

            // A temporary sample's form has not been saved yet; a saved sample's form counts as
            // finished. Example: a saved sample needing images leaves as soon as capture finishes,
            // provided the form has no changes.
            if (SelectSubmissionVm.SelectedSample.IsTemp)
            {
                submissionFinished = false;
            }
            else
            {
                submissionFinished = true;
            }

            SubmissionVm.LoadSubmission((int)SelectSubmissionVm.SelectedSample.SampleID);
            ShowSubmissionForm = true;

            // Set last, so the capture panel opens only after the sample id and the submission
            // have been loaded.
            ShowCapture = SelectSubmissionVm.SelectedSample.RequiresImages;
        }

        private void submissionVm_Close(object sender, EventArgs e)
        {
            // Closing the form returns to the sync or selection state whatever the two finished
            // flags say.
            GotoStateDependingOnConnection();
        }

        private void submissionVm_TestSubmissionAdded(object sender, EventArgs e)
        {
            submissionFinished = true;

            // Example: for a sample needing no images, captureFinished is already true, so saving
            // the form moves straight on.
            if (captureFinished && submissionFinished) GotoStateDependingOnConnection();
        }

        /// <summary>
        /// Opens the capture panel only. The form appears once capture starts, if the capture view
        /// model has no sample id at that point.
        /// </summary>
        private void selectSubmissionVm_OpenSubmissionForm(object sender, EventArgs e)
        {
            this.ShowSync = false;
            this.ShowSelectSubmission = false;
            this.ShowSubmissionForm = false;
            this.ShowCapture = true;
        }

        private void GotoStateDependingOnConnection()
        {
            // Resets both finished flags and hides every panel. When online, it shows the sync
            // panel with a cleared message; when offline, it applies the Continue logic directly,
            // giving either the sample list or a fresh capture.
            RefreshSyncStats();

            captureFinished = false;
            submissionFinished = false;
            ShowCapture = false;

            ShowSync = false;
            ShowSelectSubmission = false;
            ShowSubmissionForm = false;

            if (IsConnectedToInternet)
            {
                UpdateShowContinue();
                this.SyncMessage = null;
                ShowSync = true;
            }
            else
            {
                ContinueCommandExecute();
            }
        }

        private void RunConnectionChecker()
        {
            // Stopping any existing timer first keeps repeated calls from leaving two timers
            // ticking.
            StopConnectionChecker();

            // The first status check is synchronous, so the first panel choice uses fresh
            // connectivity instead of the initial false value.
            UpdateIsConnectedToInternet();
            GotoStateDependingOnConnection();
            connectionCheckTimer = new DispatcherTimer();
            connectionCheckTimer.Interval = TimeSpan.FromSeconds(10);
            connectionCheckTimer.Tick += connectionCheckTimer_Tick;
            connectionCheckTimer.Start();
        }

        private void StopConnectionChecker()
        {
            if (connectionCheckTimer != null)
            {
                connectionCheckTimer.Stop();
                connectionCheckTimer.Tick -= connectionCheckTimer_Tick;
                connectionCheckTimer = null;
            }
        }

        private void connectionCheckTimer_Tick(object sender, EventArgs e)
        {
            // Updates only the property; the panel changes at the next transition that reads it.
            UpdateIsConnectedToInternet();
        }

        void UpdateIsConnectedToInternet()
        {
            IsConnectedToInternet = ConnectionChecker.IsConnectedToInternet();
        }

        void UpdateShowContinue()
        {
            ShowContinue = !ClientSyncData.Instance.SyncRequired();
        }

        void RefreshSyncStats()
        {
            // When ReturnSync returns null, the last sync date and both counts keep their previous
            // values.
            var syncStatus = ClientSyncData.Instance.ReturnSync();

            if (syncStatus != null)
            {
                this.LastSyncDate = syncStatus.LastSync;
                this.SubmissionsToComplete = ClientSyncData.Instance.ReturnTestSubmissionsRequiringPhotos().Count;
                this.SubmissionsToSync = ClientSyncData.Instance.ReturnTestSubmissionsCompleteCount();
            }
        }

        void CheckNothingToSyncOrComplete()
        {

        }

        void Sync()
        {
            IsSyncing = true;
            // BatteryLifePercent is a fraction from 0 to 1, so on battery at 0.2 the prompt reads
            // "20%"; at or above 0.25, or on mains power, no prompt is shown.
            if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Offline &&
                System.Windows.Forms.SystemInformation.PowerStatus.BatteryLifePercent < 0.25)
            {
                if (MessageBox.Show(
                     "Your battery is at " + (System.Windows.Forms.SystemInformation.PowerStatus.BatteryLifePercent * 100).ToString("0") +
                     "%" + Environment.NewLine + "We suggest you connect you power." + Environment.NewLine +
                     "Continue?", "Connect to Power", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    IsSyncing = false;
                    return;
                }
            }

            try
            {
                // Sleep is prevented for the duration of the sync and allowed again in the
                // continuation, or in the catch block if starting the sync throws.
                ComputerPower.PreventSleep();

                var syncTask = ClientSyncData.Instance.RunSync();

                if (syncTask != null)
                {
                    syncTask.ContinueWith((ta) =>
                    {
                        Action act = () =>
                        {
                            IsSyncing = false;
                            ComputerPower.AllowSleep();

                            if (ta.IsFaulted)
                            {
                                RalreTra.ErrorLogger.ErrorLogHelper.LogError(ta.Exception, false, "Error Syncing");
                                MessageBox.Show("Error Synchronizing data, please try again later.");
                            }
                            else
                            {
                                CheckNothingToSyncOrComplete();
                                CaptureVm.RefreshClientAnimalTypes();
                                // After a successful sync, moves on to the sample list or a new
                                // capture, depending on what still requires photos.
                                ContinueCommandExecute();
                            }

                            RefreshSyncStats();
                        };

                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(act);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Handles exceptions thrown while starting the sync; faults inside the task are
                // handled in the continuation above.
                IsSyncing = false;
                ComputerPower.AllowSleep();
                RalreTra.ErrorLogger.ErrorLogHelper.LogError(ex, false, "Error Syncing");
                MessageBox.Show("Error Synchronizing data, please try again later.");
            }
        }
    }
}
