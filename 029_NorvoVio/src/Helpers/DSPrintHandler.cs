/*
 * Prints or previews sample labels on small custom-size pages using System.Drawing printing. Print
 * first builds labelDataFinal with ProcessPages, which repeats each sample once for every label
 * copy it needs. It then hooks BeginPrint and PrintPage on a new PrintDocument and shows either a
 * preview dialog or a print dialog. BeginPrint resets pageNumber. Each PrintPage call draws
 * labelDataFinal[pageNumber] in one of six layouts chosen by the sample's flags, then moves to the
 * next index. lcCount is shared across pages, so the fifth consecutive day-1 larval-culture page
 * is drawn with the FEC layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Syncfusion.Pdf.Barcode;
using DalbeNia.Web.Models;

namespace NorvoVio.Helpers
{
    public class DSPrintHandler : IDisposable
    {
        /// <summary>
        /// The caller's samples, one entry per sample. Dispose sets this to null, and after that
        /// Print returns without doing anything.
        /// </summary>
        private ObservableCollection<DSSampleLabelData> labelData;
        /// <summary>
        /// The expanded page list built by ProcessPages. It holds the same label object several
        /// times, one entry per printed page, and is indexed by pageNumber.
        /// </summary>
        private List<DSSampleLabelData> labelDataFinal;
        /// <summary>
        /// Chooses between the print preview dialog and the standard print dialog in Print.
        /// </summary>
        private bool isPreview;
        /// <summary>
        /// Copies per sample by type: day-1 drench 1, day-1 larval culture 4 plus 1 FEC copy, day
        /// 10-14 drench 2, and day 10-14 larval culture 3.
        /// </summary>
        private const int Day1DGPrintCount = 1;
        private const int Day1LCSplitFECPrintCount = 1;
        /// <summary>
        /// This is also the lcCount value at which PrintPageHandler switches to the FEC layout. It
        /// must therefore equal the number of normal day-1 LC copies that ProcessPages adds.
        /// </summary>
        private const int Day1LCPrintCount = 4;
        private const int D1BarcodeLabelsNeeded = 1;
        private const int Day1014DGPrintCount = 2;
        private const int Day1014LCPrintCount = 3;

        /// <summary>
        /// Index of the page being drawn. It is reset to 0 at the start of each print job and
        /// advanced after every page.
        /// </summary>
        private int pageNumber;
        private int lcCount; //tracks where we are in the process for LCs, LC prints 4 times, then a split FEC label

        /// <summary>
        /// Stores only the samples and the preview flag; nothing is expanded or printed until Print
        /// is called.
        /// </summary>
        public DSPrintHandler(ObservableCollection<DSSampleLabelData> labelData, bool isPreview)
        {
            this.labelData = labelData;
            this.isPreview = isPreview;
        }

        public void Print()
        {
            // A null or empty collection ends here silently, with no dialog shown.
            if (labelData == null || labelData.Count == 0)
            {
                return;
            }
            // When PrintHandler reports no default printer name (null, empty or whitespace), the
            // user is told and nothing is printed.
            if (string.IsNullOrWhiteSpace(PrintHandler.DefaultPrinterName()))
            {
                System.Windows.Forms.MessageBox.Show("Please connect a printer");
                return;
            }

            // The page list must be built before the document prints, because PrintPageHandler
            // indexes into it and uses its Count to stop.
            labelDataFinal = ProcessPages();

            System.Drawing.Printing.PrintDocument doc = new System.Drawing.Printing.PrintDocument();
            doc.BeginPrint += new PrintEventHandler(doc_BeginPrint);
            doc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.PrintPageHandler);
            // PaperSize and Margins are in hundredths of an inch. Each page is therefore 1.96 by
            // 0.90 inches, with 0.07 inch side margins and 0.03 inch top and bottom margins.
            System.Drawing.Printing.PaperSize paperSize = new System.Drawing.Printing.PaperSize(System.Drawing.Printing.PaperKind.Custom.ToString(), 196, 90);
            doc.DefaultPageSettings.PaperSize = paperSize;
            doc.DefaultPageSettings.Margins = new Margins(7, 7, 3, 3);

            if (isPreview)
            {
                PrintPreviewDialog preview;
                // Any exception while creating or showing the preview is caught and reported to
                // the user as a printer problem.
                try
                {
                    preview = new System.Windows.Forms.PrintPreviewDialog();
                    preview.Document = doc;
                    preview.ShowDialog();
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Problem with printer" + System.Environment.NewLine + "Check default printer is set correctly");
                }
            }
            else
            {
                System.Windows.Forms.PrintDialog pdialog = new System.Windows.Forms.PrintDialog();
                pdialog.Document = doc;
                // Printing happens only if the user confirms the dialog; cancelling prints
                // nothing.
                if (pdialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    pdialog.Document.Print();
                }
            }
        }

        /// <summary>
        /// Runs at the start of every print job, including the preview render and any print started
        /// from the preview, so each job restarts at the first page. lcCount is not reset here.
        /// </summary>
        void doc_BeginPrint(object sender, PrintEventArgs e)
        {
            pageNumber = 0;
        }

        /// <summary>
        /// Returns a new list in input order, with each sample repeated by its copy count. For
        /// example, one day-1 larval culture followed by one day 10-14 drench gives 4 + 1 + 2 = 7
        /// entries, all referring to the original label objects.
        /// </summary>
        private List<DSSampleLabelData> ProcessPages()
        {
            List<DSSampleLabelData> listPages = new List<DSSampleLabelData>();

            foreach (DSSampleLabelData lbl in labelData)
            {
                if (lbl.IsDayOne)
                {//Day 1
                    if (lbl.isLarvalCulture)
                    {//Day 1 Larvae
                      for (int i = 0; i < Day1LCPrintCount; i++)
                        { //print the list multiple times, currently 4 times
                            listPages.Add(lbl);
                        }
                        // This extra copy becomes the FEC label, because PrintPageHandler gives
                        // the FEC layout to the page drawn once lcCount has reached
                        // Day1LCPrintCount.
                        for (int i = 0; i < Day1LCSplitFECPrintCount; i++)
                        { //print the list multiple times, currently once
                            listPages.Add(lbl);
                        }
                    }
                    else
                    {//Day 1 Drench
                        for (int i = 0; i < Day1DGPrintCount; i++)
                        { //print the list multiple times, currently once
                            listPages.Add(lbl);
                        }
                    }
                }
                else
                {//Day 10-14
                    if (lbl.isLarvalCulture)
                    {//Day 10 - 14 LC
                        for (int i = 0; i < Day1014LCPrintCount; i++)
                        { //print the list multiple times, currently three times
                            listPages.Add(lbl);
                        }
                    }
                    else
                    {//Day 10 - 14 DG
                        for (int i = 0; i < Day1014DGPrintCount; i++)
                        { //print the list multiple times, currently twice
                            listPages.Add(lbl);
                        }
                    }
                }
            }
            return listPages;
        }

        //Print Handler
        private void PrintPageHandler(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            // Fonts are created for every page. printFont is used for the small text rows and
            // enlargedFont for the centered names.
            System.Drawing.Font printFont = new System.Drawing.Font("Franklin Gothic", 7, System.Drawing.FontStyle.Bold);
            System.Drawing.Font enlargedFont = new System.Drawing.Font("Franklin Gothic", 9, System.Drawing.FontStyle.Bold);
            Brush drawBrush = System.Drawing.Brushes.Black;

            // pageNumber stays in range because HasMorePages ends the job once it reaches
            // labelDataFinal.Count.
            DSSampleLabelData lbl = labelDataFinal[pageNumber];

            string labID = "LID: " + lbl.LabId.ToString();

            // Barcode labels take priority over the day and culture flags, and this branch never
            // changes lcCount.
            if (lbl.IsD1BarcodeLabel)
            {
                PdfCode128Barcode barCode = new PdfCode128Barcode();
                // Encodes the lab id, prefixed with @L, as a Code 128 barcode with the
                // human-readable text turned off.
                barCode.Text = string.Format("@L{0}", lbl.LabId);
                barCode.BarHeight = 20f;
                barCode.TextDisplayLocation = TextLocation.None;

                using (Image barcodeImage = barCode.ToImage())
                {
                    // Centers the barcode horizontally within the margin area, with its top 20
                    // units above the bottom margin edge, matching the bar height.
                    g.DrawImage(barcodeImage, new Point(((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - barcodeImage.Width / 2, e.MarginBounds.Bottom - 20));
                }
                SizeF labIDMessage = g.MeasureString(labID, printFont);
                int yLabPos = e.MarginBounds.Top;
                g.DrawString(labID, printFont, drawBrush, e.MarginBounds.Left, yLabPos);
                // Adds 20 percent of the line height as a gap before the centered client name.
                yLabPos += (int)(labIDMessage.Height * 1.2); // space between lab id and client name

                SizeF ownerName = g.MeasureString(lbl.ClientName, printFont);
                g.DrawString(lbl.ClientName, printFont, drawBrush, (((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((ownerName.Width / 2))), yLabPos);
                yLabPos += (int)(ownerName.Height);

                SizeF d1Message1 = g.MeasureString("DS D1", printFont);
                g.DrawString("DS D1", printFont, drawBrush, (((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((ownerName.Width / 2))), yLabPos);
                yLabPos += (int)(ownerName.Height);
            }
            else
            {
                // Non-barcode layouts start at a fixed y of 10 rather than at MarginBounds.Top.
                // Each row advances by the taller of the two strings drawn on it.
                if (lbl.IsDayOne)
                { //label for, day1 drench or larvae
                    if (lbl.isLarvalCulture)
                    {
                        // lcCount counts the normal day-1 LC pages already drawn. While it is 0 to
                        // 3 the normal layout is drawn and the count rises; once it reaches 4, the
                        // next page gets the FEC layout and the count returns to 0. This relies on
                        // a sample's copies being consecutive in labelDataFinal, as ProcessPages
                        // adds them.
                        if(lcCount != Day1LCPrintCount)
                        {
                            // The first row shows today's date as U:, right-aligned against the
                            // right margin.
                            SizeF dayDate = g.MeasureString("U: " + DateTime.Now.ToShortDateString(), printFont);
                            int yDateStart = 10;
                            g.DrawString(labID, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                            g.DrawString("U: " + DateTime.Now.ToShortDateString(), printFont, drawBrush, e.MarginBounds.Right - (dayDate.Width), yDateStart);
                            yDateStart += (int)dayDate.Height;

                            SizeF ownerName = g.MeasureString(lbl.ClientName, printFont);
                            g.DrawString(lbl.ClientName, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                            
                            // D: is today plus seven days, drawn on the same row as the client
                            // name.
                            SizeF day14Date = g.MeasureString("D: " + DateTime.Now.AddDays(7).ToShortDateString(), printFont);
                            g.DrawString("D: " + DateTime.Now.AddDays(7).ToShortDateString(), printFont, drawBrush, e.MarginBounds.Right - (day14Date.Width), yDateStart);
                            // Advancing by the taller of the two strings keeps the next row from
                            // overlapping either one.
                            if ((int)day14Date.Height >= (int)ownerName.Height)
                            {
                                yDateStart += (int)(day14Date.Height);
                            }
                            else
                            {
                                yDateStart += (int)(ownerName.Height);
                            }
                            
                            SizeF animalName = g.MeasureString(lbl.AnimalName, printFont);
                            g.DrawString(lbl.AnimalName, printFont, drawBrush, e.MarginBounds.Right - (animalName.Width), yDateStart);

                            SizeF csSizeF = g.MeasureString("DS D1", printFont);
                            g.DrawString("DS D1", printFont, drawBrush, e.MarginBounds.Left, yDateStart);

                            if ((int)csSizeF.Height >= (int)animalName.Height)
                            {
                                yDateStart += (int)(csSizeF.Height);
                            }
                            else
                            {
                                yDateStart += (int)(animalName.Height);
                            }


                            SizeF dgNameEnlarged = g.MeasureString(lbl.DrenchGroupName, enlargedFont);
                            // The drench group name is centered in the larger font, 10 units below
                            // the last row.
                            g.DrawString(lbl.DrenchGroupName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((dgNameEnlarged.Width / 2)), yDateStart + 10);

                            lcCount++;
                        }
                        else
                        {
                            // Uses the same header rows as the normal larval layout, followed by
                            // the group name and an FEC line.
                            SizeF dayDate = g.MeasureString("U: " + DateTime.Now.ToShortDateString(), printFont);
                            int yDateStart = 10;
                            g.DrawString(labID, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                            g.DrawString("U: " + DateTime.Now.ToShortDateString(), printFont, drawBrush, e.MarginBounds.Right - (dayDate.Width), yDateStart);
                            yDateStart += (int)dayDate.Height;

                            SizeF ownerName = g.MeasureString(lbl.ClientName, printFont);
                            g.DrawString(lbl.ClientName, printFont, drawBrush, e.MarginBounds.Left, yDateStart);

                            SizeF day14Date = g.MeasureString("D: " + DateTime.Now.AddDays(7).ToShortDateString(), printFont);
                            g.DrawString("D: " + DateTime.Now.AddDays(7).ToShortDateString(), printFont, drawBrush, e.MarginBounds.Right - (day14Date.Width), yDateStart);
                            if ((int)day14Date.Height >= (int)ownerName.Height)
                            {
                                yDateStart += (int)(day14Date.Height);
                            }
                            else
                            {
                                yDateStart += (int)(ownerName.Height);
                            }

                            SizeF animalName = g.MeasureString(lbl.AnimalName, printFont);
                            g.DrawString(lbl.AnimalName, printFont, drawBrush, e.MarginBounds.Right - (animalName.Width), yDateStart);

                            SizeF csSizeF = g.MeasureString("DS D1", printFont);
                            g.DrawString("DS D1", printFont, drawBrush, e.MarginBounds.Left, yDateStart);

                            if ((int)csSizeF.Height >= (int)animalName.Height)
                            {
                                // Only half the row height is added here, so the group name and
                                // FEC lines start higher than the group name does in the normal
                                // layout.
                                yDateStart += (int)(csSizeF.Height / 2);
                            }
                            else
                            {
                                yDateStart += (int)(animalName.Height / 2);
                            }

                            SizeF dgNameEnlarged = g.MeasureString(lbl.DrenchGroupName, enlargedFont);
                            g.DrawString(lbl.DrenchGroupName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((dgNameEnlarged.Width / 2)), yDateStart + 10);
                            yDateStart += (int)(dgNameEnlarged.Height);

                            SizeF fecNameEnlarged = g.MeasureString("FEC", enlargedFont);
                            g.DrawString("FEC", enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((fecNameEnlarged.Width / 2)), yDateStart + 10);
                            // Resetting the counter makes the next day-1 larval culture sample
                            // start at its first normal copy.
                            lcCount = 0;
                        }
                    }
                    else
                    { //day 1 drench label
                        // Day-1 drench layout: lab id and DS D1 on the first row, the client name
                        // below, then the group and animal names centered in the larger font.
                        SizeF dayLabel = g.MeasureString("DS D1", printFont);
                        int yDateStart = 10;
                        g.DrawString(labID, printFont, drawBrush, e.MarginBounds.Left, yDateStart);

                        g.DrawString("DS D1", printFont, drawBrush, e.MarginBounds.Right - (dayLabel.Width), yDateStart);
                        yDateStart += (int)(dayLabel.Height);

                        SizeF ownerName = g.MeasureString(lbl.ClientName, printFont);
                        g.DrawString(lbl.ClientName, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                        yDateStart += (int)(ownerName.Height);

                        SizeF dgNameEnlarged = g.MeasureString(lbl.DrenchGroupName, enlargedFont);
                        g.DrawString(lbl.DrenchGroupName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((dgNameEnlarged.Width / 2)), yDateStart + 10);
                        yDateStart += (int)(dgNameEnlarged.Height);
                        SizeF animalName = g.MeasureString(lbl.AnimalName, printFont);
                        g.DrawString(lbl.AnimalName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((animalName.Width / 2)), yDateStart + 10);
                    }
                }
                else //day 10-14 label for dg or lc
                {
                    if (lbl.isLarvalCulture)
                    {
                        // Day 10-14 larval layout: the same date rows as day 1, with LC and DS
                        // D10/14 on the third row in place of the animal name.
                        SizeF dayDate = g.MeasureString("U: " + DateTime.Now.ToShortDateString(), printFont);
                        int yDateStart = 10;
                        g.DrawString(labID, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                        g.DrawString("U: " + DateTime.Now.ToShortDateString(), printFont, drawBrush, e.MarginBounds.Right - (dayDate.Width), yDateStart);
                        yDateStart += (int)dayDate.Height;

                        SizeF ownerName = g.MeasureString(lbl.ClientName, printFont);
                        g.DrawString(lbl.ClientName, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                        SizeF day14Date = g.MeasureString("D: " + DateTime.Now.AddDays(7).ToShortDateString(), printFont);
                        g.DrawString("D: " + DateTime.Now.AddDays(7).ToShortDateString(), printFont, drawBrush, e.MarginBounds.Right - (day14Date.Width), yDateStart);
                        if ((int)day14Date.Height >= (int)ownerName.Height)
                        {
                            yDateStart += (int)(day14Date.Height);
                        }
                        else
                        {
                            yDateStart += (int)(ownerName.Height);
                        }

                        SizeF lcLabel = g.MeasureString("LC", printFont);
                        g.DrawString("LC", enlargedFont, drawBrush, e.MarginBounds.Right - lcLabel.Width, yDateStart);

                        SizeF dayLabel = g.MeasureString("DS D10/14", printFont);
                        g.DrawString("DS D10/14", printFont, drawBrush, e.MarginBounds.Left, yDateStart);

                        if ((int)dayLabel.Height >= (int)lcLabel.Height)
                        {
                            yDateStart += (int)(dayLabel.Height);
                        }
                        else
                        {
                            yDateStart += (int)(lcLabel.Height);
                        }

                        SizeF dgNameEnlarged = g.MeasureString(lbl.DrenchGroupName, enlargedFont);
                        g.DrawString(lbl.DrenchGroupName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((dgNameEnlarged.Width / 2)), yDateStart + 10);
                    }
                    else
                    { //day 10-14 drench label
                        // The day 10-14 drench layout matches the day-1 drench layout except for
                        // the DS D10/14 text.
                        SizeF dayLabel = g.MeasureString("DS D10/14", printFont);
                        int yDateStart = 10;

                        g.DrawString(labID, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                        g.DrawString("DS D10/14", printFont, drawBrush, e.MarginBounds.Right - (dayLabel.Width), yDateStart);
                        yDateStart += (int)(dayLabel.Height);

                        SizeF ownerName = g.MeasureString(lbl.ClientName, printFont);
                        g.DrawString(lbl.ClientName, printFont, drawBrush, e.MarginBounds.Left, yDateStart);
                        yDateStart += (int)(ownerName.Height);

                        SizeF dgNameEnlarged = g.MeasureString(lbl.DrenchGroupName, enlargedFont);
                        g.DrawString(lbl.DrenchGroupName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((dgNameEnlarged.Width / 2)), yDateStart + 10);
                        yDateStart += (int)(dgNameEnlarged.Height);
                        SizeF animalName = g.MeasureString(lbl.AnimalName, printFont);
                        g.DrawString(lbl.AnimalName, enlargedFont, drawBrush, ((e.MarginBounds.Left + e.MarginBounds.Right) / 2) - ((animalName.Width / 2)), yDateStart + 10);
                    }
                }
            }
           
            // Worked example with 7 pages: drawing index 6 makes pageNumber 7, so HasMorePages
            // becomes false.
            pageNumber++;
            e.HasMorePages = labelDataFinal.Count > pageNumber;
        }

        /// <summary>
        /// Drops both references and nothing more. After this, Print returns early because
        /// labelData is null.
        /// </summary>
        public void Dispose()
        {
            if (labelDataFinal != null)
            {
                labelDataFinal = null;
            }
            if (labelData != null)
            {
                labelData = null;
            }

        }
    }
}
