using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DalbeNia.Web.Models;

namespace NorvoVio.Helpers
{
    /// <summary>
    /// Prints the test submission labels: one label per lab ID in the data, carrying the
    /// submission barcode ("@L" and the lab ID) and the client name.
    /// </summary>
    public class TSLabelPrintHandler
    {
        private readonly ObservableCollection<SampleLabelData> labelData;
        private readonly bool isPreview;
        private List<SampleLabelData> pages;
        private int pageNumber;

        public TSLabelPrintHandler(ObservableCollection<SampleLabelData> labelData, bool isPreview)
        {
            this.labelData = labelData;
            this.isPreview = isPreview;
        }

        /// <summary>
        /// One entry per lab ID, in the order the lab IDs first appear.
        /// </summary>
        public List<SampleLabelData> ProcessPages()
        {
            if (labelData == null)
            {
                return new List<SampleLabelData>();
            }
            return labelData.GroupBy(v => v.LabId).Select(v => v.First()).ToList();
        }

        public void Print()
        {
            if (labelData == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(PrintHandler.DefaultPrinterName()))
            {
                System.Windows.Forms.MessageBox.Show("Please connect a printer");
                return;
            }

            pages = ProcessPages();

            PrintDocument doc = new PrintDocument();
            doc.BeginPrint += (s, e) => { pageNumber = 0; };
            doc.PrintPage += PrintPageHandler;
            doc.DefaultPageSettings.PaperSize = new PaperSize(PaperKind.Custom.ToString(), 196, 90);
            doc.DefaultPageSettings.Margins = new Margins(7, 7, 3, 3);

            if (isPreview)
            {
                try
                {
                    var preview = new PrintPreviewDialog();
                    preview.Document = doc;
                    preview.ShowDialog();
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Problem with printer" + Environment.NewLine + "Check default printer is set correctly");
                }
            }
            else
            {
                var pdialog = new System.Windows.Forms.PrintDialog();
                pdialog.Document = doc;
                if (pdialog.ShowDialog() == DialogResult.OK)
                {
                    pdialog.Document.Print();
                }
            }
        }

        private void PrintPageHandler(object sender, PrintPageEventArgs e)
        {
            // A submission with no pages still gets one call from the printing system.
            if (pages.Count == 0)
            {
                e.HasMorePages = false;
                return;
            }

            SampleLabelData lbl = pages[pageNumber];
            PrintHandler.DrawLabel(e.Graphics, e.MarginBounds, "LID: " + lbl.LabId, lbl.ClientName, "@L" + lbl.LabId);

            pageNumber++;
            e.HasMorePages = pageNumber < pages.Count;
        }
    }
}
