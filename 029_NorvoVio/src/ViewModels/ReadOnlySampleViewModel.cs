/*
 * Shows one sample read-only after ViewSampleReadOnly loads it by id into SamplesReadOnly, and
 * offers two commands that open modal windows. The edit command opens an edit window for the
 * loaded sample and reloads it afterwards. The review command opens a markup window only when the
 * sample has a completion date and the current staff member holds the markup permission; a true
 * result from that window leads on to the edit window. IsIndividual and ShowIndividual read
 * through to the loaded sample, and the SamplesReadOnly setter raises notifications for both. The
 * constructor itself loads nothing.
 */
using System;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using System.Linq.Expressions;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;


namespace NorvoVio.ViewModels
{
    public class ReadOnlySampleViewModel : ViewModelBase
    {
        #region online samples
        public ReadOnlySampleViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// Starts the asynchronous load and returns before SamplesReadOnly is set.
        /// </summary>
        public void ViewSampleReadOnly(Int32 labId)
        {
            LoadReadOnlySample(labId);
        }

        private void SetupCommands()
        {
            EditSampleWindowCommand = new RelayCommand(EditSampleWindowCommandExecute);
            ReviewMarkupCommand = new RelayCommand(ReviewMarkupCommandExecute);
        }

        RelayCommand _ReviewMarkupCommand;
        public RelayCommand ReviewMarkupCommand
        {
            get
            {
                return _ReviewMarkupCommand;
            }
            set
            {
                _ReviewMarkupCommand = value;
                RaisePropertyChanged(() => ReviewMarkupCommand);
            }
        }

        /// <summary>
        /// Needs a loaded sample with a Date_Completed value, and then returns the staff permission
        /// flag; a completed sample viewed by staff without the permission gives false.
        /// </summary>
        private Boolean ReviewMarkupCommandCanExecute()
        {
            if(SamplesReadOnly != null)
            {
                if(SamplesReadOnly.Date_Completed != null)
                {
                    return WebFactory.Staff.MarkupControllerPerm;
                }
            }
            return false;
        }

        /// <summary>
        /// On refusal, the message is chosen in this order: sample still processing, missing
        /// permission, then generic. The generic text appears when no sample is loaded and the user
        /// holds the permission.
        /// </summary>
        private void ReviewMarkupCommandExecute()
        {
            if(ReviewMarkupCommandCanExecute() == true)
            {
                MarkupWindowLibrary.MarkupWindow mw = new MarkupWindowLibrary.MarkupWindow(SamplesReadOnly.SampleID, true, false);
                // Assigns a factory, so each call builds a new ViewSampleCommentsWindow.
                mw.SampleCommentsWindow = () => new NorvoVio.Markup.ViewSampleCommentsWindow();
                Boolean? result =  mw.ShowDialog();

                if(result == true)
                {
                    // Opens the edit window on mw.SampleId, read from the markup window after it
                    // closes; no reload follows.
                    TestSubmissionWindows.EditSampleWindow tsW = new TestSubmissionWindows.EditSampleWindow(true);
                    tsW.LoadExistingSample(mw.SampleId);
                    tsW.ShowDialog();
                }
            }
            else
            {
                if(SamplesReadOnly != null && SamplesReadOnly.Date_Completed == null)
                {
                    MessageBox.Show("This sample is still being processed");
                }
                else if(WebFactory.Staff.MarkupControllerPerm == false)
                {
                    MessageBox.Show("You do not have permission to review markups");
                }
                else
                {
                    MessageBox.Show("Unable to review Markup");
                }
            }
        }

        RelayCommand _EditSampleWindowCommand;
        public RelayCommand EditSampleWindowCommand
        {
            get
            {
                return _EditSampleWindowCommand;
            }
            set
            {
                _EditSampleWindowCommand = value;
                RaisePropertyChanged(() => EditSampleWindowCommand);
            }
        }

        /// <summary>
        /// Editing needs only a loaded sample.
        /// </summary>
        private Boolean EditSampleWindowCommandCanExecute()
        {
            return !(SamplesReadOnly == null);
        }

        /// <summary>
        /// After the dialog closes, the sample is always reloaded. A true result first starts an
        /// extra load, so two downloads run, each with its own client, and the one that finishes
        /// last sets SamplesReadOnly.
        /// </summary>
        private void EditSampleWindowCommandExecute()
        {
            if (EditSampleWindowCommandCanExecute() == true)
            {
                TestSubmissionWindows.EditSampleWindow tsW = new TestSubmissionWindows.EditSampleWindow(true);
                tsW.LoadExistingSample(SamplesReadOnly.SampleID);

                Boolean? result = tsW.ShowDialog();

                if (result != null && result.Value == true)
                {
                    ViewSampleReadOnly(this.SamplesReadOnly.SampleID);
                }

                LoadReadOnlySample(this.SamplesReadOnly.SampleID);
            }
        }

        SamplesReadOnly _SamplesReadOnly;
        public SamplesReadOnly SamplesReadOnly
        {
            get
            {
                return _SamplesReadOnly;
            }
            set
            {
                // Also notifies IsIndividual and ShowIndividual, because both derive from the
                // sample.
                if (!Object.Equals(value, SamplesReadOnly))
                {
                    _SamplesReadOnly = value;
                    RaisePropertyChanged(() => SamplesReadOnly);                  
                    RaisePropertyChanged(() => IsIndividual);
                    RaisePropertyChanged(() => ShowIndividual);
                }
            }
        }

        /// <summary>
        /// Reads false while nothing is loaded. Setting it with no sample loaded does nothing;
        /// otherwise the value is written straight onto the loaded object.
        /// </summary>
        public Boolean IsIndividual
        {
            get
            {
                if (SamplesReadOnly == null)
                    return false;
                return SamplesReadOnly.IsIndividual;
            }
            set
            {
                if (SamplesReadOnly != null && !Object.Equals(value, IsIndividual))
                {
                    SamplesReadOnly.IsIndividual = value;                  
                    RaisePropertyChanged(() => IsIndividual);
                    RaisePropertyChanged(() => ShowIndividual);
                }
            }
        }

        /// <summary>
        /// No separate notification is raised for this; it comes from the IsIndividual and SamplesReadOnly setters.
        /// </summary>
        public Boolean ShowIndividual
        {
            get
            {
                return IsIndividual;
            }
        }

        #region read data from server
        private void LoadReadOnlySample(Int32 sampleId)
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_ReadOnlySamples_DownloadStringCompleted);
            // For example, sampleId 7 gives "api/sample/returnSamplesReadOnly/?sampleID=7".
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnSamplesReadOnly/?sampleID=" + sampleId.ToString()));
        }

        void wc_ReadOnlySamples_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_ReadOnlySamples_DownloadStringCompleted;

            // On error, SamplesReadOnly keeps its previous value.
            if (e.Error == null)
            {
                SamplesReadOnly = JsonConvert.DeserializeObject<SamplesReadOnly>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes both commands that SetupCommands created in the constructor.
        /// </summary>
        protected override void DoDispose(Boolean disposing)
        {
            if (disposing)
            {
                EditSampleWindowCommand.Dispose();
                ReviewMarkupCommand.Dispose();
            }
        }
        #endregion
    }
}
