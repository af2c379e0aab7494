/*
 * Shows a lab's report, either as a PDF in a viewer control or as HTML in a browser control, and
 * lets the user save, print or close it. GeneratePDFReport stores the lab id and starts two
 * independent downloads, one for the PDF bytes and one for a suggested file name, which may finish
 * in either order. Assigning PDFReport loads the bytes into the viewer and switches which view is
 * visible, so the externally set viewer fields must already be in place. Export and Print take the
 * PDF path whenever PDFReport is set and the HTML path otherwise.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using System.Windows.Documents;
using Syncfusion.Windows.PdfViewer;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Web;
using System.Windows.Controls;

namespace NorvoVio.ViewModels
{
    public class ExportResultsViewModel : ViewModelBase
    {
        #region Fields
        private RelayCommand _CloseCommand;
        private RelayCommand _ExportCommand;
        private RelayCommand _PrintCommand;
        /// <summary>
        /// A null value means no PDF is held; Export, Print and both visibility properties branch
        /// on it.
        /// </summary>
        private byte[] _PDFReport;
        private string _HtmlReport;
        private int _labId;
        private string _filename;
        private int _Progress;
        private string _Transfered;
        private string _Total;
        /// <summary>
        /// These three are assigned from outside. pdfViewer and pdfContainer must be set before
        /// PDFReport is assigned or the report is closed, because LoadPdf and UnloadPdf use them
        /// directly. They are a PdfDocumentView, a DocumentContainer and a WebBrowser, held as
        /// object so the class loads (e.g. under test) where WPF cannot be loaded.
        /// </summary>
        internal object pdfViewer;
        internal object pdfContainer;
        public object wb;
        #endregion

        public ExportResultsViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// Both requests read LabId, so it is set before either starts. Their responses arrive
        /// separately, so Filename may still be null when the PDF loads and sets the viewer
        /// tooltip.
        /// </summary>
        public void GeneratePDFReport(int labId)
        {
            LabId = labId;
            GetPDFReport();
            GetFilename();
        }

        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            PrintCommand = new RelayCommand(PrintCommandExecute);
            ExportCommand = new RelayCommand(ExportCommandExecute);
        }

        #region Properties

        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set { _CloseCommand = value;RaisePropertyChanged(() => CloseCommand); }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        private void CloseCommandExecute()
        {
            // Unloads before raising Close, so the viewer has released the document and its layout
            // handler before listeners react.
            UnloadPdf();

            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }
        public event EventHandler Close;

        public RelayCommand ExportCommand
        {
            get { return _ExportCommand; }
            set
            {
                _ExportCommand = value;
                RaisePropertyChanged(() => ExportCommand);
            }
        }

        private bool ExportCommandCanExecute()
        {
            // Either a file name or HTML text is enough to proceed. The caller then chooses the
            // save by PDFReport alone, so with a file name but no PDF the HTML save runs.
            return !string.IsNullOrEmpty(Filename) || !string.IsNullOrEmpty(HtmlReport);
        }

        private void ExportCommandExecute()
        {
            if (ExportCommandCanExecute())
            {
                if (PDFReport != null)
                {
                    SavePDFReport();
                }
                else
                {
                    SaveHtmlReport();
                }
            }
            else
            {
                ShowMessage("Unable to generate Html Report");
            }
        }

        public RelayCommand PrintCommand
        {
            get { return _PrintCommand; }
            set
            {
                _PrintCommand = value;
                RaisePropertyChanged(() => PrintCommand);
            }
        }
        private bool PrintCommandCanExecute()
        {
            return !string.IsNullOrEmpty(Filename) || !string.IsNullOrEmpty(HtmlReport);
        }

        private void PrintCommandExecute()
        {
            if (PrintCommandCanExecute())
            {
                if (PDFReport != null)
                {
                    PrintPDFReport();
                }
                else
                {
                    PrintHtmlReport();
                }
            }
            else
            {
                MessageBox.Show("Unable to Print Html Report");
            }
        }

        /// <summary>
        /// Exactly one of WebBrowserVisible and PDFBrowserVisible is Visible at any time, since
        /// both follow whether PDFReport is null.
        /// </summary>
        public Visibility WebBrowserVisible
        {
            get
            {
                if (PDFReport != null)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility PDFBrowserVisible
        {
            get
            {
                if (PDFReport == null)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public byte[] PDFReport
        {
            get { return _PDFReport; }
            set
            {
                // There is no equality check, so every assignment, even of the same array, reloads
                // the viewer and raises all three notifications.
                _PDFReport = value;
                LoadPdf();

                RaisePropertyChanged(() => PDFReport);
                // By name, so the setter runs where WPF's Visibility type cannot be loaded (e.g.
                // under test).
                RaisePropertyChanged(nameof(PDFBrowserVisible));
                RaisePropertyChanged(nameof(WebBrowserVisible));
            }
        }

        public string HtmlReport
        {
            get { return _HtmlReport; }
            set
            {
                if (!Equals(value, HtmlReport))
                {
                    _HtmlReport = value;
                    RaisePropertyChanged(() => HtmlReport);
                    RaisePropertyChanged(() => HtmlReportDecoded);
                }
            }
        }

        public string HtmlReportDecoded
        {
            get
            {
                // Turns entity-encoded markup back into HTML, for example "&lt;p&gt;" into "<p>".
                return HttpUtility.HtmlDecode(HtmlReport);
            }
        }

        public int LabId
        {
            get { return _labId; }
            set
            {
                if (!Equals(value, LabId))
                {
                    _labId = value;
                    RaisePropertyChanged(() => LabId);
                }
            }
        }

        public string Filename
        {
            get { return _filename; }
            set
            {
                if (!Equals(value, Filename))
                {
                    _filename = value;
                    RaisePropertyChanged(() => Filename);
                }
            }
        }

        public int Progress
        {
            get { return _Progress; }
            set
            {
                if (!Equals(value, Progress))
                {
                    _Progress = value;
                    RaisePropertyChanged(() => Progress);
                }
            }
        }
        public string Transfered
        {
            get { return _Transfered; }
            set
            {
                if (!Equals(value, Transfered))
                {
                    _Transfered = value;
                    RaisePropertyChanged(() => Transfered);
                }
            }
        }
        public string Total
        {
            get { return _Total; }
            set
            {
                if (!Equals(value, Total))
                {
                    _Total = value;
                    RaisePropertyChanged(() => Total);
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Copies the downloaded bytes unchanged into the chosen file, and File.Create replaces any
        /// existing file of that name. A null name from AskSaveFileName means the user cancelled,
        /// and nothing is written. Any failure while creating or writing the file is reported
        /// through ShowMessage instead of being thrown.
        /// </summary>
        private void SavePDFReport()
        {
            var fileName = AskSaveFileName(Filename, "PDF File (.pdf)|*.pdf");
            if (fileName != null)
            {
                try
                {
                    using (var stream = File.Create(fileName))
                    {

                        using (var memoryStream = new MemoryStream(PDFReport))
                        {
                            memoryStream.CopyTo(stream);
                            memoryStream.Close();
                        }

                        stream.Close();
                    }
                }
                catch
                {
                    ShowMessage("Cannot export to file '" + fileName + "'" + Environment.NewLine +
                                    "Please ensure that the file is not open");
                }
            }
        }

        // The save dialog and message box are kept apart so the export runs (e.g. under test)
        // where WPF cannot be loaded. Returns the chosen file, or null when cancelled.
        protected virtual string AskSaveFileName(string fileName, string filter)
        {
            var saveFileDialog = new SaveFileDialog { FileName = fileName, Filter = filter };
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed;
            // false and null both give null.
            return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
        }

        protected virtual void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Writes HtmlReportDecoded rather than the raw HtmlReport, so the file holds real markup.
        /// OpenFile creates the chosen file or truncates an existing one, and Encoding.Default
        /// takes its code page from the platform and system settings. Any failure is reported in a
        /// message box.
        /// </summary>
        private void SaveHtmlReport()
        {
            var saveFileDialog = new SaveFileDialog();

            saveFileDialog.FileName = Filename;
            saveFileDialog.Filter = "Html File (.html)|*.html";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    using (var stream = (FileStream)saveFileDialog.OpenFile())
                    {
                        using (var streamWriter = new StreamWriter(stream, Encoding.Default))
                        {
                            streamWriter.Write(HtmlReportDecoded);
                        }
                    }
                }
                catch
                {
                    MessageBox.Show("Cannot export to file '" + saveFileDialog.FileName + "'" + Environment.NewLine +
                                    "Please ensure that the file is not open");
                }
            }
        }

        /// <summary>
        /// Clears the previous document and its layout handler first, so repeated assignments of
        /// PDFReport do not stack LayoutUpdated subscriptions. It then maximizes the container,
        /// shows Filename as the tooltip and loads the bytes through a new memory stream.
        /// </summary>
        protected virtual void LoadPdf()
        {
            var pdfViewer = (PdfDocumentView)this.pdfViewer;
            UnloadPdf();

            ((Syncfusion.Windows.Tools.Controls.DocumentContainer)pdfContainer).IsInMDIMaximizedState = true;
            pdfViewer.ToolTip = Filename;
            pdfViewer.Load(new MemoryStream(_PDFReport));
            pdfViewer.LayoutUpdated += PdfViewer_LayoutUpdated;
        }

        void PdfViewer_LayoutUpdated(object sender, EventArgs e)
        {
            var pdfViewer = (PdfDocumentView)this.pdfViewer;
            // Keeps the zoom at 50 percent or more: a zoom of 30 after a layout pass is raised to
            // 50, while 80 is left alone. This runs on every layout pass while a document is
            // loaded.
            if (pdfViewer.ZoomPercentage < 50)
            {
                pdfViewer.ZoomTo(50);
            }
        }

        /// <summary>
        /// Runs before each load and on Close, detaching the zoom handler before the document is
        /// unloaded.
        /// </summary>
        protected virtual void UnloadPdf()
        {
            var pdfViewer = (PdfDocumentView)this.pdfViewer;
            pdfViewer.LayoutUpdated -= PdfViewer_LayoutUpdated;
            pdfViewer.Unload();
        }

        private void PrintPDFReport()
        {
            try
            {
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {

                    // Prints through the viewer's own paginator, so the pages match the viewer's
                    // layout; the second argument is the job description shown in the print queue.
                    DocumentPaginator documentPaginator = ((PdfDocumentView)pdfViewer).PrintDocument.DocumentPaginator;
                    printDialog.PrintDocument(documentPaginator, "PDF Reports Print");

                }
            }
            catch
            {
                MessageBox.Show("Unable to print report");
            }
        }

        /// <summary>
        /// Asks the browser control's MSHTML document to run its Print command, with the true
        /// argument letting it show its own dialog. Any exception, including one raised when no
        /// document is loaded, ends in a message box.
        /// </summary>
        private void PrintHtmlReport()
        {
            try
            {
                (((WebBrowser)wb).Document as mshtml.IHTMLDocument2).execCommand("Print", true, null);
            }
            catch
            {
                MessageBox.Show("Unable to print report");
            }
        }

        /// <summary>
        /// Downloads the report as raw bytes rather than JSON, and the completion handler assigns
        /// them to PDFReport, which loads the viewer.
        /// </summary>
        private void GetPDFReport()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadDataCompleted += GetPDF_wc_DownloadDataCompleted;
            wc.DownloadDataAsync(WebFactory.BuildUri("api/email/GetPDFReport/?labId=" + LabId));
        }

        void GetHtml_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= GetHtml_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The body is a JSON string literal, so deserializing it removes the quoting and
                // escapes.
                HtmlReport = JsonConvert.DeserializeObject<string>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        void GetPDF_wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadDataCompleted -= GetPDF_wc_DownloadDataCompleted;

            if (e.Error == null)
            {
                // This runs when the response arrives, so pdfViewer and pdfContainer must already
                // be set by then.
                PDFReport = e.Result;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        private void GetFilename()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += GenerateFilename_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/clientreport/generatefilename/?labId=" + LabId));
        }

        void GenerateFilename_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= GenerateFilename_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The name arrives as a JSON string literal and is unquoted here. It becomes the
                // suggested name in the save dialogs and the viewer tooltip on the next load.
                Filename = JsonConvert.DeserializeObject<string>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the close and export commands when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                CloseCommand.Dispose();
                ExportCommand.Dispose();
            }
        }
        #endregion
    }
}
