/*
 * Backs the help chooser. On creation it starts an asynchronous download of help topics from the
 * MarkupHelp API into HelpTopics. Its commands open a single video window or a single PDF window.
 * Each child window is created on first use, reused while open and forgotten when it closes, so
 * the next command builds a new one. HelpClosing closes whichever child windows are still open.
 */
using MarkupWindowLibrary.Video;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace MarkupWindowLibrary.ViewModels
{
    public class SelectHelpViewModel : ViewModelBase
    {
        private IEnumerable<MarkupHelp> _HelpTopics;
        VideoPlayerWindow vidPlayer;
        MarkupWindowLibrary.Markup.PDFHelpWindow pdfWin;

        public SelectHelpViewModel() : base()
        {
            SetupCommands();
            LoadHelpTopics();
        }

        #region Command Setups

        private void SetupCommands()
        {
            SetupCommand(() => MarkupVideoCommand);
            SetupCommandGeneric<MarkupHelp>(() => OpenDocumentCommand, OpenDocumentCommandExecute);
        }

        #endregion

        public RelayCommand MarkupVideoCommand
        {
            get; set;
        }

        private void MarkupVideoCommandExecute()
        {
            if (vidPlayer == null)
            {
                vidPlayer = new VideoPlayerWindow();
                vidPlayer.Closed += (s, ea) => vidPlayer = null;
            }

            // A loaded but inactive window is brought forward. Otherwise Show covers both the
            // first display and a window that is already showing.
            if (vidPlayer.IsLoaded && !vidPlayer.IsActive)
            {
                vidPlayer.Activate();
            }
            else
            {
                vidPlayer.Show();
            }
        }

        public RelayCommandGeneric<MarkupHelp> OpenDocumentCommand
        {
            get; set;
        }

        private void OpenDocumentCommandExecute(MarkupHelp value)
        {
            if (value == null)
                return;

            if (pdfWin == null)
            {
                pdfWin = new MarkupWindowLibrary.Markup.PDFHelpWindow();
                pdfWin.Closed += (s, ea) => pdfWin = null;
                // The topic list is passed once, when the window is built, so later changes to
                // HelpTopics do not reach an open window.
                pdfWin.SetupTopics(HelpTopics);
            }

            if (pdfWin.IsLoaded && !pdfWin.IsActive)
            {
                pdfWin.Activate();
            }
            else
            {
                pdfWin.Show();
            }
            // Selecting the topic after Show is what makes the PDF window download and load the
            // document.
            pdfWin.SelectTopic(value);

        }

        private void LoadHelpTopics()
        {
            // Skipped in the designer so no network call runs there; ViewModelLocator supplies
            // sample topics instead.
            if (DesignMode.InDesignMode)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += helpTopics_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/MarkupHelp/MarkupHelp"));
        }

        private void helpTopics_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadStringCompleted -= helpTopics_wc_DownloadStringCompleted;
            }

            // On failure the error goes to WebErrorHelper and HelpTopics keeps its previous value,
            // which is null if nothing loaded before.
            if (e.Error != null)
            {
                WebErrorHelper.ProcessWebError(e.Error);
                return;
            }

            HelpTopics = JsonConvert.DeserializeObject<IEnumerable<MarkupHelp>>(e.Result);
        }

        #region Properties

        public IEnumerable<MarkupHelp> HelpTopics
        {
            get { return _HelpTopics; }
            set
            {
                _HelpTopics = value;
                RaisePropertyChanged(() => HelpTopics);
            }
        }
        #endregion

        public void HelpClosing()
        {
            if (vidPlayer != null)
                vidPlayer.Close();

            if (pdfWin != null)
                pdfWin.Close();
        }
    }
}
