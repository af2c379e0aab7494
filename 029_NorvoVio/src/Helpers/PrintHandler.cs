using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.Pdf.Barcode;
using DalbeNia.Web.Models;

namespace NorvoVio.Helpers
{
    /// <summary>
    /// Prints one label per sample on the same small label paper as DSPrintHandler. Each sample
    /// label carries the sample barcode ("@S" and the sample ID, as read by the barcode box).
    /// With printLabLabel a label per test submission ("@L" and the lab ID) comes first.
    /// </summary>
    public class PrintHandler
    {
        private readonly ObservableCollection<SampleLabelData> labelData;
        private readonly bool isPreview;
        private readonly bool printLabLabel;
        private List<LabelObject> pages;
        private int pageNumber;

        public PrintHandler(ObservableCollection<SampleLabelData> labelData, bool isPreview, bool printLabLabel)
        {
            this.labelData = labelData;
            this.isPreview = isPreview;
            this.printLabLabel = printLabLabel;
        }

        /// <summary>
        /// The name of the default printer; empty when none is set up.
        /// </summary>
        public static string DefaultPrinterName()
        {
            try
            {
                return new PrinterSettings().PrinterName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The label pages in print order: the lab labels (one per lab ID, when asked for), then
        /// one label per sample.
        /// </summary>
        public List<LabelObject> ProcessPages()
        {
            var list = new List<LabelObject>();
            if (labelData == null)
            {
                return list;
            }
            if (printLabLabel)
            {
                foreach (var lbl in labelData.GroupBy(v => v.LabId).Select(v => v.First()))
                {
                    list.Add(new LabelObject { LabId = lbl.LabId.ToString(), Text = lbl.ClientName });
                }
            }
            foreach (var lbl in labelData)
            {
                list.Add(new LabelObject
                {
                    LabId = lbl.LabId.ToString(),
                    SampleId = lbl.SampleId.ToString(),
                    Text = string.Join(" ", new[] { lbl.AnimalName, lbl.SampleName }.Where(v => !string.IsNullOrWhiteSpace(v)))
                });
            }
            return list;
        }

        public void Print()
        {
            if (labelData == null)
            {
                return;
            }

            pages = ProcessPages();

            PrintDocument doc = new PrintDocument();
            doc.BeginPrint += (s, e) => { pageNumber = 0; };
            doc.PrintPage += PrintPageHandler;
            PrintLabels(doc, isPreview);
        }

        /// <summary>
        /// Puts the document on the label paper and shows it in a preview, or prints it through
        /// the print dialog; says so when no printer is set up.
        /// </summary>
        internal static void PrintLabels(PrintDocument doc, bool isPreview)
        {
            if (string.IsNullOrWhiteSpace(DefaultPrinterName()))
            {
                System.Windows.Forms.MessageBox.Show("Please connect a printer");
                return;
            }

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
            // An empty label list still gets one call from the printing system.
            if (pages.Count == 0)
            {
                e.HasMorePages = false;
                return;
            }

            LabelObject lbl = pages[pageNumber];
            bool isLabLabel = lbl.SampleId == null;
            DrawLabel(e.Graphics, e.MarginBounds, "LID: " + lbl.LabId + (isLabLabel ? "" : "  SID: " + lbl.SampleId), lbl.Text,
                isLabLabel ? "@L" + lbl.LabId : "@S" + lbl.SampleId);

            pageNumber++;
            e.HasMorePages = pageNumber < pages.Count;
        }

        /// <summary>
        /// Two text rows at the top and a Code 128 barcode centred at the bottom of the label.
        /// </summary>
        internal static void DrawLabel(Graphics g, Rectangle bounds, string firstLine, string secondLine, string barcodeText)
        {
            using (var printFont = new System.Drawing.Font("Franklin Gothic", 7, FontStyle.Bold))
            {
                int y = bounds.Top;
                g.DrawString(firstLine, printFont, Brushes.Black, bounds.Left, y);
                y += (int)g.MeasureString(firstLine, printFont).Height;
                if (!string.IsNullOrEmpty(secondLine))
                {
                    g.DrawString(secondLine, printFont, Brushes.Black, bounds.Left, y);
                }

                PdfCode128Barcode barCode = new PdfCode128Barcode();
                barCode.Text = barcodeText;
                barCode.BarHeight = 20f;
                barCode.TextDisplayLocation = TextLocation.None;
                using (Image barcodeImage = barCode.ToImage())
                {
                    g.DrawImage(barcodeImage, new Point(((bounds.Left + bounds.Right) / 2) - barcodeImage.Width / 2, bounds.Bottom - 20));
                }
            }
        }
    }
}
