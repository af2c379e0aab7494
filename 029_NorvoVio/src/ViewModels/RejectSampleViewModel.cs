/*
 * Records a sample issue on the server, either for one sample or for every sample of a lab, with a
 * user-entered reason. The caller first picks the mode and target with RejectSingle or RejectAll,
 * then the bound RejectCommand checks the reason and sends one GET request. The request is guarded
 * by the shared IsRejecting flag. The completion handler clears that flag, shows a confirmation
 * and raises Close through CloseCommand when the server reports success. The WebClient is unhooked
 * and disposed after each request.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using System.Net;
using NorvoVio.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;
using ObvoTia.Helpers;
namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Chooses between two endpoints using IsRejectAll, which RejectAll and RejectSingle set
    /// together with the matching id.
    /// </summary>
    public class RejectSampleViewModel : ViewModelBase
    {
        #region Fields
        private RelayCommand _CloseCommand;

        private RelayCommand _RejectCommand;

        /// <summary>
        /// Nullable so an unset id can be told apart; int?.ToString gives an empty string when it
        /// is null, which would send an empty sampleId.
        /// </summary>
        private int? _sampleID;
        private int _LabID;
        private string _rejectedReason;

        private bool _IsRejectAll;
        /// <summary>
        /// Shared by both reject paths, so a single-sample and a lab-wide request cannot run at the
        /// same time.
        /// </summary>
        private bool _IsRejecting;
        #endregion

        #region Constructors
        public RejectSampleViewModel()
        {
            SetupCommands();
        }       
            

        #endregion

        #region Setup Commands
        private void SetupCommands()
        {
            this.CloseCommand = new RelayCommand(CloseCommandExecute);
            
            this.RejectCommand = new RelayCommand(RejectCommandExecute);
        }
        #endregion

        #region Closing       

        public RelayCommand CloseCommand
        {
            get
            {
                return this._CloseCommand;
            }
            set
            {
                this._CloseCommand = value;
                RaisePropertyChanged(() => this.CloseCommand);
            }
        }

        private void CloseCommandExecute()
        {
            if (this.Close != null)
            {
                this.Close(this, EventArgs.Empty);
            }
        }

        public event EventHandler Close;
        #endregion                             
        
        public RelayCommand RejectCommand
        {
            get
            {
                return this._RejectCommand;
            }
            set
            {
                this._RejectCommand = value;
                RaisePropertyChanged(() => this.RejectCommand);
            }
        }

        /// <summary>
        /// The reason must contain something other than whitespace; for example, three spaces fail
        /// the check.
        /// </summary>
        private bool RejectCommandCanExecute()
        {            
            return !string.IsNullOrWhiteSpace(this.RejectedReason);
        }

        /// <summary>
        /// Validation happens here rather than in the command, and a missing reason is reported in
        /// a message box.
        /// </summary>
        private void RejectCommandExecute()
        {
            if (this.RejectCommandCanExecute())
            {
                if (this.IsRejectAll)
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
                MessageBox.Show("A Sample Issue is required");
            }
        }

        public int? SampleID
        {
            get
            {
                return this._sampleID;
            }
            set
            {
                this._sampleID = value;
                RaisePropertyChanged(() => this.SampleID);
            }
        }

        public int LabID
        {
            get
            {
                return this._LabID;
            }
            set
            {
                this._LabID = value;
                RaisePropertyChanged(() => this.LabID);
            }
        }

        public string RejectedReason
        {
            get
            {
                return this._rejectedReason;
            }
            set
            {
                if (value != this.RejectedReason)
                {
                    this._rejectedReason = value;
                    RaisePropertyChanged(() => this.RejectedReason);
                }
            }
        }

        /// <summary>
        /// Sets the mode before the id so the next RejectCommand call goes to the lab-wide endpoint
        /// with this lab id.
        /// </summary>
        public void RejectAll(int labId)
        {
            this.IsRejectAll = true;

            this.LabID = labId;
        }

        /// <summary>
        /// Switches to single-sample mode; the LabID from an earlier RejectAll call is left as it
        /// was but is not used in this mode.
        /// </summary>
        public void RejectSingle(int sampleId)
        {
            this.IsRejectAll = false;

            this.SampleID = sampleId;            
        }

        public bool IsRejectAll
        {
            get
            {
                return this._IsRejectAll;
            }
            set
            {
                if (value != this.IsRejectAll)
                {
                    this._IsRejectAll = value;
                    RaisePropertyChanged(() => this.IsRejectAll);
                }
            }
        }

        public bool IsRejecting
        {
            get
            {
                return this._IsRejecting;
            }
            set
            {
                if (value != this.IsRejecting)
                {
                    this._IsRejecting = value;
                    RaisePropertyChanged(() => this.IsRejecting);
                }
            }
        }

        /// <summary>
        /// Sends the sample id and the URI-escaped reason as query values, so a reason such as bad
        /// seal travels as bad%20seal.
        /// </summary>
        private void RejectSingleSample()
        {
            if (this.IsRejecting)
            {
                MessageBox.Show("Reporting Sample Issue in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            //Begin the message
            this.IsRejecting = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RejectSingleSample_wc_DownloadStringCompleted;


            wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/sample/Reject/?sampleId={0}&rejectedReason={1}", this.SampleID.ToString(), Uri.EscapeDataString(this.RejectedReason ?? string.Empty))));
        }

        /// <summary>
        /// The server returns the updated sample. Only a non-null sample without errors confirms
        /// the issue and closes the window; otherwise the window stays open with no message.
        /// </summary>
        void RejectSingleSample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Stop the message     
            this.IsRejecting = false;

            var wc = (WebClient)sender; ;
            wc.DownloadStringCompleted -= RejectSingleSample_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var sample = JsonConvert.DeserializeObject<Sample>(e.Result);
                if (sample != null)
                {
                    //No errors recording the issue
                    if (!sample.HasErrors)
                    {
                        MessageBox.Show("Sample Issue recorded.", "Sample Issue Recorded");

                        //Close the window
                        this.CloseCommand.Execute();
                    }
                }

            }
            else
            {
                //Something wrong
                WebErrorHelper.ProcessWebError(e.Error);
            }

            //Release
            wc.Dispose();
        }

        /// <summary>
        /// Same request pattern as the single path, but it sends the lab id to the lab-wide
        /// endpoint.
        /// </summary>
        private void RejectAllSample()
        {
            if (this.IsRejecting)
            {
                MessageBox.Show("Reporting all Sample Issues in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            //Begin the message
            this.IsRejecting = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RejectAllSample_wc_DownloadStringCompleted;


            wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/sample/RejectAllSamples/?labId={0}&rejectedReason={1}", this.LabID.ToString(), Uri.EscapeDataString(this.RejectedReason ?? string.Empty))));
        }

        /// <summary>
        /// The server returns a plain boolean; false leaves the window open without a message, and
        /// true confirms and closes.
        /// </summary>
        void RejectAllSample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Stop the message     
            this.IsRejecting = false;

            var wc = (WebClient)sender; ;
            wc.DownloadStringCompleted -= RejectAllSample_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var succeeded = JsonConvert.DeserializeObject<bool>(e.Result);
                if (succeeded)
                {
                    MessageBox.Show("All Sample Issues recorded.", "All Sample Issues Recorded");

                    //Close the window
                    this.CloseCommand.Execute();
                }


            }
            else
            {
                //Something wrong
                WebErrorHelper.ProcessWebError(e.Error);
            }

            //Release
            wc.Dispose();
        }

        #region Disposing
        /// <summary>
        /// Releases both commands created in SetupCommands when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseCommand.Dispose();
                
                this.RejectCommand.Dispose();                
            }

        }

        #endregion



    }
}
