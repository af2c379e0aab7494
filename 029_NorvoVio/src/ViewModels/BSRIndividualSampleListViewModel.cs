/*
 * Lists the samples the server returns for one individual name and opens a chosen one in the
 * sample editor. The constructor stores the name, wires the two commands and starts an
 * asynchronous download. The download's completion handler fills Samples, preselects the first one
 * and, when there is exactly one, opens it at once without waiting for the user. Opening a sample
 * first raises CloseView so the owner can dismiss this list, then shows the edit window modally.
 */
namespace NorvoVio.ViewModels
{
    #region Using Directives
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NorvoVio.Models;
    using System.Net;
    using RalreTra.ViewModels;
    using RalreTra.Shared;
    using System.Windows;
    using ObvoTia.Helpers;
    #endregion

    public class BSRIndividualSampleListViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set once by the constructor. LoadSamples builds its query from it, so it must be
        /// assigned before that call.
        /// </summary>
        private string IndividualName;

        #endregion

        #region Constructor

        public BSRIndividualSampleListViewModel(string individualName)
        {
            IndividualName = individualName;
            SetupCommands();
            // This only starts the download. Samples stays null until the completion handler runs.
            LoadSamples();
           
        }

        #endregion


        #region Commands

        private void SetupCommands()
        {
            this.CloseCommand = new RelayCommand(() => CloseCommandExecute());
            OpenSampleCommand = new RelayCommand(() => OpenSampleCommandExecute());
        }

        #region Property ==> CloseCommand

        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
            }
        }

        /// <summary>
        /// Raises CloseView only when a handler is attached; otherwise it does nothing.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseView != null)
            {
                CloseView(this, new EventArgs());
            }
        }

        public event EventHandler CloseView;

        #endregion

        #region Property ==> OpenSampleCommand

        private RelayCommand _OpenSampleCommand;
        public RelayCommand OpenSampleCommand
        {
            get { return _OpenSampleCommand; }
            set
            {
                _OpenSampleCommand = value;
            }
        }

        private void OpenSampleCommandExecute()
        {
            if (SelectedSample == null)
            {
                MessageBox.Show("Please select a sample");
                return;
            }
            // CloseView is raised before the editor opens, so the owner can close this list.
            // ShowDialog then blocks until the editor is closed.
            CloseCommandExecute();
            TestSubmissionWindows.EditSampleWindow wnd = new TestSubmissionWindows.EditSampleWindow(true);
            wnd.LoadExistingSample(SelectedSample.SampleID);
            wnd.ShowDialog();
        }

        #endregion

        #endregion

        #region Load Methods

        private void LoadSamples()
        {

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += bsrIndividualSamples_wc_DownloadStringCompleted;
            // The individual name is URL-encoded and appended to the query string.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/BsrIndividualSamples/?individualname=" + WebUtility.UrlEncode(IndividualName)));

        }

        private void bsrIndividualSamples_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // Each load uses its own client, so the handler is detached and the client is disposed
            // once the single response has been handled.
            wc.DownloadStringCompleted -= bsrIndividualSamples_wc_DownloadStringCompleted;

            if (e.Error == null)
            {

                Samples = JsonConvert.DeserializeObject<IEnumerable<SamplesReadOnly>>(e.Result);

                // FirstOrDefault leaves SelectedSample null for an empty result, so the open
                // command then shows the selection prompt.
                SelectedSample = Samples.FirstOrDefault();

                // With one sample the list is skipped and that sample's editor opens at once; with
                // two or more, the list waits for the user's choice.
                if (Samples.Count() == 1)
                {
                    OpenSampleCommandExecute();
                }
            }
            else
            {
                // On error, Samples and SelectedSample keep their previous values, which are null
                // on the first load.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion


        #region Properties

        #region Property ==> Samples
        private IEnumerable<SamplesReadOnly> _Samples;

        public IEnumerable<SamplesReadOnly> Samples
        {
            get { return _Samples; }
            set
            {
                if (!object.Equals(value, Samples))
                {
                    _Samples = value;
                    RaisePropertyChanged(() => Samples);
                }
            }
        }
        #endregion

        #region Property ==> SelectedSample
        private SamplesReadOnly _SelectedSample;

        public SamplesReadOnly SelectedSample
        {
            get { return _SelectedSample; }
            set
            {
                if (!object.Equals(value, SelectedSample))
                {
                    _SelectedSample = value;
                    RaisePropertyChanged(() => SelectedSample);
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Disposes the two commands created in SetupCommands, so it relies on the constructor
        /// having run.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                CloseCommand.Dispose();
                OpenSampleCommand.Dispose();
            }
        }

    }
}
