/*
 * Shows help PDFs in a viewer window. The combo box holds MarkupHelp topics. Picking one sets the
 * window title and resolves the topic's DocumentLink to a file under a CyneRex folder in the temp
 * directory. The file is downloaded from pdfURI unless it was already fetched during this
 * process's run, then loaded into pdfviewer1. SetupTopics must run before SelectTopic so the
 * selected item is in the list, and SelectTopic changing the selection is what starts the download
 * and load. Download and file errors are shown in a message box and leave the viewer unchanged.
 */
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DalbeNia.Web.Models;
using RalreTra.Shared;

namespace MarkupWindowLibrary.Markup
{
    /// <summary>
    /// Interaction logic for PDFHelpWindow.xaml
    /// </summary>
    public partial class PDFHelpWindow : ChromelessWindow
    {
        private string filePath = null;
        Dictionary<string, string> files = null;
        /// <summary>
        /// Base URL; the topic's DocumentLink is appended as it stands to form each download
        /// address.
        /// </summary>
        private string pdfURI = "https://training-media.example/videos/TrainingPDFs/";
        public PDFHelpWindow()
        {
            InitializeComponent();
            // Hooked here so that user picks and SelectTopic calls both run the same
            // download-and-load path.
            helpPDFCombobox.SelectionChanged += helpPDFCombobox_SelectionChanged;
            UseNativeChrome = true;
        }

        public void SetupTopics(IEnumerable<MarkupHelp> topics)
        {
            helpPDFCombobox.ItemsSource = topics;
        }

        public void SelectTopic(MarkupHelp topic)
        {
            helpPDFCombobox.SelectedItem = topic;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void helpPDFCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var curTopic = helpPDFCombobox.SelectedItem as MarkupHelp;

            if (curTopic == null)
                return;

            var filename = curTopic.DocumentLink;

            this.Title = curTopic.ButtonText;

            var d = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CyneRex"));

            // Ending baseDir with exactly one separator makes the prefix check below match only
            // paths inside the folder, not a sibling folder such as CyneRexOld.
            var baseDir = d.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var targetPath = Path.GetFullPath(Path.Combine(baseDir, filename));
            // A link such as ..\x.pdf resolves outside the temp folder and is dropped here without
            // any message.
            if (!targetPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                return;

            filePath = targetPath;

            if (!alreadyDownloaded(filePath))
            {
                var wc = WebFactory.ReturnWebClient();
                try
                {
                    wc.DownloadFile($"{pdfURI}{filename}", filePath);
                }
                catch (System.Net.WebException ex)
                {
                    MessageBox.Show(this, ex.Message, this.Title);
                    return;
                }
                catch (IOException ex)
                {
                    MessageBox.Show(this, ex.Message, this.Title);
                    return;
                }
            }

            pdfviewer1.Load(filePath);
        }

        public bool alreadyDownloaded(string file)
        {
            // A missing file reports the minimum 1601 UTC write time, so it counts as not
            // downloaded. A file written before this process started is fetched again.
            return File.GetLastWriteTimeUtc(file) > System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime();
        }

    }
}
