/*
 * Records a sample issue, or a referral, from a reason entered in a dialog. Reject does one of
 * three things: if trainingSample is set, it marks that training sample in memory; otherwise it
 * sends a GET for one sample or for all of a lab's samples. Which of the two applies depends on
 * whether RejectSingle or RejectAll was called last. Refer raises SampleReferred with the reason
 * and does nothing else. IsRejecting blocks a second request while one is pending. Each completion
 * handler clears the flag, shows the outcome and raises Close on success. Messages and web errors
 * go through virtual methods, so a subclass can replace the dialogs.
 */
using System;
using System.Net;
using CyneRex.Models;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using Newtonsoft.Json;
using NorvoVio.Models;
using RalreTra.Shared;
using System.Windows;
using MarkupWindowLibrary.Helpers;

namespace MarkupWindowLibrary
{
    public class RejectSampleViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Backing fields for the three commands, filled once by SetupCommands; each setter raises
        /// change notification so bindings pick up a replaced command.
        /// </summary>
        private RelayCommand _ReferCommand;

        private RelayCommand _CloseCommand;

        private RelayCommand _RejectCommand;

        #endregion

        #region Constructors

        public RejectSampleViewModel()
        {
            SetupCommands();
        }
        #endregion

        #region "Commands"

        /// <summary>
        /// When set, the single-sample path records the issue locally without a web call; the
        /// reject-all path never looks at it.
        /// </summary>
        public TrainingSample trainingSample;

        private void SetupCommands()
        {
            // The commands are built from execute methods alone; the checks for a missing reason
            // happen inside those methods, which show a message instead of acting.
            CloseCommand = new RelayCommand(CloseCommandExecute);
            RejectCommand = new RelayCommand(RejectCommandExecute);
            ReferCommand = new RelayCommand(ReferCommandExecute);
        }

        public RelayCommand ReferCommand
        {
            get { return _ReferCommand; }
            set
            {
                _ReferCommand = value;
                RaisePropertyChanged(() => ReferCommand);
            }
        }

        public void ReferCommandExecute()
        {
            // A reason made only of whitespace counts as missing. Referral neither closes the
            // dialog nor calls the server; that is left to SampleReferred's handlers.
            if (string.IsNullOrWhiteSpace(RejectedReason) == false)
            {
                SampleReferred(this, new SampleReferredEventArgs(RejectedReason));
            }
            else
            {
                ShowMessage("Please enter a reason for referral");
            }
        }

        public event EventHandler<SampleReferredEventArgs> SampleReferred;

        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        void CloseCommandExecute()
        {
            // Also called after every successful reject, so Close signals both a cancel and a
            // completed action.
            Close?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler Close;

        public RelayCommand RejectCommand
        {
            get { return _RejectCommand; }
            set
            {
                _RejectCommand = value;
                RaisePropertyChanged(() => RejectCommand);
            }
        }

        private bool RejectCommandCanExecute()
        {
            // True only when the reason has at least one non-whitespace character: "  " gives
            // false and "cracked" gives true.
            if (string.IsNullOrWhiteSpace(RejectedReason))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void RejectCommandExecute()
        {
            if (RejectCommandCanExecute())
            {
                // The mode comes from whichever of RejectAll or RejectSingle ran last; with
                // neither, IsRejectAll is false and the single path runs.
                if (IsRejectAll == true)
                {
                    RejectAllSample();
                }
                else
                {
                    RejectSingleSample();
                }
            }
            else
            {
                ShowMessage("A Sample Issue is required");
            }
        }

        #endregion

        #region "Properties"

        private int? _sampleID;

        /// <summary>
        /// Set by RejectSingle and read only on the single-sample web path.
        /// </summary>
        public int? SampleID
        {
            get { return _sampleID; }
            set
            {
                _sampleID = value;
                RaisePropertyChanged(() => SampleID);
            }
        }

        private int _LabID;

        /// <summary>
        /// Set by RejectAll and read only on the reject-all web path.
        /// </summary>
        public int LabID
        {
            get { return _LabID; }
            set
            {
                _LabID = value;
                RaisePropertyChanged(() => LabID);
            }
        }

        private string _rejectedReason;
        public string RejectedReason
        {
            get { return _rejectedReason; }
            // Notification fires only on a real change, so rebinding the same text raises nothing.
            set { if (value != this.RejectedReason)
                {
                    _rejectedReason = value;
                    RaisePropertyChanged(() => RejectedReason);
                } }
        }

        public void RejectAll(int labId)
        {
            // Call before RejectCommand runs, to pick the all-samples mode and its lab.
            IsRejectAll = true;
            LabID = labId;
        }

        public void RejectSingle(int sampleId)
        {
            // Call before RejectCommand runs, to pick the single-sample mode and its sample.
            IsRejectAll = false;
            SampleID = sampleId;
        }

        private bool _IsRejectAll;

        public bool IsRejectAll
        {
            get { return _IsRejectAll; }
            set
            {
                if (value != this.IsRejectAll)
                {
                    _IsRejectAll = value;
                    RaisePropertyChanged(() => IsRejectAll);
                }
            }
        }

        private bool _IsRejecting;

        /// <summary>
        /// True from the start of a web request until its completion handler runs; the single and
        /// all paths share it, so the two cannot overlap.
        /// </summary>
        public bool IsRejecting
        {
            get { return _IsRejecting; }
            set
            {
                if (value != this.IsRejecting)
                {
                    _IsRejecting = value;
                    RaisePropertyChanged(() => IsRejecting);
                }
            }
        }
       


        #endregion

        #region "Methods"


        /// <summary>
        /// Marks the training sample as referred and closes the dialog
        /// </summary>
        private void RejectTraining()
        {
            // The sample object is changed in place with no server call, then the dialog closes.
            trainingSample.Rejected = true;
            trainingSample.RejectedReason = this.RejectedReason;
            ShowMessage("Sample Referred.", "Sample Referred");
            this.CloseCommand.Execute();
        }

        /// <summary>
        /// Registers sample Issue and closes dialog on successfull call
        /// </summary>
        private void RejectSingleSample()
        {
            if (IsRejecting)
            {
                ShowMessage("Reporting Sample Issue in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            #region "handles training"

            // The training shortcut returns before IsRejecting is set, so it never leaves the flag
            // raised.
            if (trainingSample != null)
            {
                RejectTraining();
                return;
            }

            #endregion

            IsRejecting = true;

            var wc = WebFactory.ReturnWebClient();
            // The handler is attached before the asynchronous call starts, so the completion
            // cannot be missed.
            wc.DownloadStringCompleted += RejectSingleSample_wc_DownloadStringCompleted;

            // The reason is escaped for the query string: "cracked & leaking" becomes
            // "cracked%20%26%20leaking".
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/Reject/?sampleId=" + SampleID.ToString() + "&rejectedReason=" + Uri.EscapeDataString(this.RejectedReason)));
        }

        /// <summary>
        /// Handles the download Sample Issue web call response
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RejectSingleSample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared first, whatever the outcome, so the user can retry after a failure.
            IsRejecting = false;

            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RejectSingleSample_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var sample = JsonConvert.DeserializeObject<Sample>(e.Result);

                // A null sample or one with errors gives no message, leaves the dialog open and
                // keeps RejectedSample as it was.
                if (sample != null && sample.HasErrors == false)
                {
                    RejectedSample = sample;
                    ShowMessage("Sample Issue recorded.", "Sample Issue Recorded");

                    this.CloseCommand.Execute();
                }
            }
            else
            {
                ShowWebError(e.Error);
            }
            // The client is disposed on every path, after its handler has been removed.
            wc.Dispose();
        }

        /// <summary>
        /// The sample as the server returned it once its issue was recorded; null until then.
        /// </summary>
        public Sample RejectedSample { get; private set; }

        // Kept apart so the commands run (e.g. under test) where the window types cannot be loaded.
        protected virtual void ShowMessage(string message, string caption = "")
        {
            MessageBox.Show(message, caption);
        }

        protected virtual void ShowWebError(Exception error)
        {
            WebErrorHelper.ProcessWebError(error);
        }

        /// <summary>
        /// Registers reported a Sample Issue for all the lab samples
        /// </summary>
        private void RejectAllSample()
        {
            // The same IsRejecting guard as the single path, with its own wording.
            if (IsRejecting)
            {
                ShowMessage("Reporting all Sample Issues in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsRejecting = true;

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RejectAllSample_wc_DownloadStringCompleted;
            // Uses LabID and the escaped reason; SampleID plays no part here.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/RejectAllSamples/?labId=" + LabID.ToString() + "&rejectedReason=" + Uri.EscapeDataString(this.RejectedReason)));
        }

        /// <summary>
        /// Handles the reporting Sample Issue download Sample Issue web call response
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RejectAllSample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsRejecting = false;

            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RejectAllSample_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The body is read as a JSON boolean; only true shows the message and closes,
                // while false leaves the dialog open and silent.
                var noCheckingLeft = JsonConvert.DeserializeObject<bool>(e.Result);

                if (noCheckingLeft == true)
                {
                    ShowMessage("All Sample Issues recorded.", "All Sample Issues Recorded");

                    this.CloseCommand.Execute();
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }


        #endregion

        #region "Disposable"

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only for an explicit dispose, releasing the close and reject commands.
                CloseCommand.Dispose();
                RejectCommand.Dispose();
            }
        }

        #endregion

    }
}
