using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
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

            pages = ProcessPages();

            PrintDocument doc = new PrintDocument();
            doc.BeginPrint += (s, e) => { pageNumber = 0; };
            doc.PrintPage += PrintPageHandler;
            PrintHandler.PrintLabels(doc, isPreview);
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
