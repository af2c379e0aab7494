/*
 * Builds the monthly report worksheet with the Open XML SDK and assigns it to the given worksheet
 * part. Rows 1 to 5 hold headings and row 7 holds column headers, with their text taken by index
 * from the workbook's shared string table. In the loop branch, each entry of the class's
 * monthlyReportView collection becomes one row, starting at row 8. A spacer row and a row showing
 * NumberOfSamples follow, then merges, print settings and a drawing reference, all appended in the
 * order the schema requires.
 */
#region Using
using System;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Windows;
using MarkupWindowLibrary;
#endregion
namespace NorvoVio.Reports
{
    /// <summary>
    /// Monthly Report View
    /// </summary>
    partial class MonthlyReportViewTemplate
    {
        #region Methods
        /// <summary>
        /// Generate Monthly Report Content
        /// </summary>
        /// <param name="worksheetPart1">Worksheet part1</param>
        private void GenerateWorksheetPart1Content(WorksheetPart worksheetPart1)
        {
            // The worksheet is built unattached and assigned only at the end, so worksheetPart1
            // keeps its old content until the final line. The "r" prefix is the relationships
            // namespace, used by the relationship id attributes that PageSetup and Drawing write.
            Worksheet worksheet2 = new Worksheet();
            worksheet2.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

            SheetProperties sheetProperties1 = new SheetProperties();
            // Theme 5 picks a theme colour slot for the sheet tab rather than a fixed RGB value,
            // so the tab colour follows the workbook theme.
            TabColor tabColor1 = new TabColor(){ Theme = (UInt32Value)5U };
            // FitToPage turns on the fit-to-page options set on PageSetup below. Without it, Excel
            // ignores FitToHeight and prints at the Scale value alone.
            PageSetupProperties pageSetupProperties1 = new PageSetupProperties(){ FitToPage = true };

            sheetProperties1.Append(tabColor1);
            sheetProperties1.Append(pageSetupProperties1);
            // The used range grows with the collection. With 3 entries, Count + 12 = 15, so the
            // reference reads "A1:G15".
            SheetDimension sheetDimension1 = new SheetDimension(){ Reference = "A1:G" + (monthlyReportView.Count + 12).ToString() };

            SheetViews sheetViews1 = new SheetViews();

            // The sheet opens selected, at 90 percent zoom, in the workbook's first view (id 0).
            SheetView sheetView1 = new SheetView(){ TabSelected = true, ZoomScale = (UInt32Value)90U, ZoomScaleNormal = (UInt32Value)90U, WorkbookViewId = (UInt32Value)0U };
            // ActiveCell and the sequence of references are both set to E12, because the selection
            // element carries its own list of selected ranges besides the active cell.
            Selection selection39 = new Selection(){ ActiveCell = "E12" };
            ListValue<StringValue> listValue39 = new ListValue<StringValue>();
            listValue39.InnerText = "E12";

            selection39.SequenceOfReferences = listValue39;

            sheetView1.Append(selection39);

            sheetViews1.Append(sheetView1);
            SheetFormatProperties sheetFormatProperties1 = new SheetFormatProperties(){ DefaultRowHeight = 14.25D };

            Columns columns1 = new Columns();
            // Custom widths are given for columns A to E and G. Column F has no Column entry and
            // keeps the sheet's default width.
            Column column1 = new Column(){ Min = (UInt32Value)1U, Max = (UInt32Value)1U, Width = 17.5D, CustomWidth = true };
            Column column2 = new Column(){ Min = (UInt32Value)2U, Max = (UInt32Value)2U, Width = 30D, CustomWidth = true };
            Column column3 = new Column(){ Min = (UInt32Value)3U, Max = (UInt32Value)3U, Width = 15.625D, CustomWidth = true };
            Column column4 = new Column(){ Min = (UInt32Value)4U, Max = (UInt32Value)4U, Width = 14.5D, CustomWidth = true };
            Column column5 = new Column(){ Min = (UInt32Value)5U, Max = (UInt32Value)5U, Width = 12.25D, CustomWidth = true };
            Column column7 = new Column(){ Min = (UInt32Value)7U, Max = (UInt32Value)7U, Width = 14.75D, CustomWidth = true };

            columns1.Append(column1);
            columns1.Append(column2);
            columns1.Append(column3);
            columns1.Append(column4);
            columns1.Append(column5);
            columns1.Append(column7);

            SheetData sheetData1 = new SheetData();

            // Rows 1 to 3 have no cells and exist only to fix their heights, leaving blank space
            // at the top. The span "1:7" marks columns A to G as the row's range.
            Row row1 = new Row(){ RowIndex = (UInt32Value)1U, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 16.5D, CustomHeight = true };
            Row row2 = new Row(){ RowIndex = (UInt32Value)2U, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 15D, CustomHeight = true };
            Row row3 = new Row(){ RowIndex = (UInt32Value)3U, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 43.5D, CustomHeight = true };
            Row row4 = new Row(){ RowIndex = (UInt32Value)4U, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 39D, CustomHeight = true };

            // A4 holds shared string index 0. B4 to G4 have no value but share style 6, so the
            // merged area A4:G4 keeps one look across its width.
            Cell cell1 = new Cell(){ CellReference = "A4", StyleIndex = (UInt32Value)6U, DataType = CellValues.SharedString };
            CellValue cellValue126 = new CellValue();
            cellValue126.Text = "0";

            cell1.Append(cellValue126);
            Cell cell2 = new Cell(){ CellReference = "B4", StyleIndex = (UInt32Value)6U };
            Cell cell3 = new Cell(){ CellReference = "C4", StyleIndex = (UInt32Value)6U };
            Cell cell4 = new Cell(){ CellReference = "D4", StyleIndex = (UInt32Value)6U };
            Cell cell5 = new Cell(){ CellReference = "E4", StyleIndex = (UInt32Value)6U };
            Cell cell6 = new Cell(){ CellReference = "F4", StyleIndex = (UInt32Value)6U };
            Cell cell7 = new Cell(){ CellReference = "G4", StyleIndex = (UInt32Value)6U };

            row4.Append(cell1);
            row4.Append(cell2);
            row4.Append(cell3);
            row4.Append(cell4);
            row4.Append(cell5);
            row4.Append(cell6);
            row4.Append(cell7);

            Row row5 = new Row(){ RowIndex = (UInt32Value)5U, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 15D };

            // Same pattern as row 4: A5 shows shared string index 1, and B5 to G5 are empty cells
            // with style 7 inside the merged area A5:G5.
            Cell cell8 = new Cell(){ CellReference = "A5", StyleIndex = (UInt32Value)7U, DataType = CellValues.SharedString };
            CellValue cellValue127 = new CellValue();
            cellValue127.Text = "1";

            cell8.Append(cellValue127);
            Cell cell9 = new Cell(){ CellReference = "B5", StyleIndex = (UInt32Value)7U };
            Cell cell10 = new Cell(){ CellReference = "C5", StyleIndex = (UInt32Value)7U };
            Cell cell11 = new Cell(){ CellReference = "D5", StyleIndex = (UInt32Value)7U };
            Cell cell12 = new Cell(){ CellReference = "E5", StyleIndex = (UInt32Value)7U };
            Cell cell13 = new Cell(){ CellReference = "F5", StyleIndex = (UInt32Value)7U };
            Cell cell14 = new Cell(){ CellReference = "G5", StyleIndex = (UInt32Value)7U };

            row5.Append(cell8);
            row5.Append(cell9);
            row5.Append(cell10);
            row5.Append(cell11);
            row5.Append(cell12);
            row5.Append(cell13);
            row5.Append(cell14);

            // No row 6 is created, so it stays blank at the default height. Row 7 is the column
            // header row, using shared string indices 2 through 8 for columns A to G.
            Row row7 = new Row(){ RowIndex = (UInt32Value)7U, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 25.5D, CustomHeight = true };

            Cell cell15 = new Cell(){ CellReference = "A7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue128 = new CellValue();
            cellValue128.Text = "2";

            cell15.Append(cellValue128);

            Cell cell16 = new Cell(){ CellReference = "B7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue129 = new CellValue();
            cellValue129.Text = "3";

            cell16.Append(cellValue129);

            Cell cell17 = new Cell(){ CellReference = "C7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue130 = new CellValue();
            cellValue130.Text = "4";

            cell17.Append(cellValue130);

            Cell cell18 = new Cell(){ CellReference = "D7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue131 = new CellValue();
            cellValue131.Text = "5";

            cell18.Append(cellValue131);

            Cell cell19 = new Cell(){ CellReference = "E7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue132 = new CellValue();
            cellValue132.Text = "6";

            cell19.Append(cellValue132);

            Cell cell20 = new Cell(){ CellReference = "F7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue133 = new CellValue();
            cellValue133.Text = "7";

            cell20.Append(cellValue133);

            Cell cell21 = new Cell(){ CellReference = "G7", StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
            CellValue cellValue134 = new CellValue();
            cellValue134.Text = "8";

            cell21.Append(cellValue134);

            row7.Append(cell15);
            row7.Append(cell16);
            row7.Append(cell17);
            row7.Append(cell18);
            row7.Append(cell19);
            row7.Append(cell20);
            row7.Append(cell21);

            // Rows are appended in ascending RowIndex order, as SpreadsheetML expects. Any row
            // added here must keep that order or the file may need repair when opened.
            sheetData1.Append(row1);
            sheetData1.Append(row2);
            sheetData1.Append(row3);
            sheetData1.Append(row4);
            sheetData1.Append(row5);
            sheetData1.Append(row7);
            // i and j always hold the same next row number. i is the UInt32Value written as
            // RowIndex, and j is the int appended to column letters for cell references. Both must
            // advance together.
            UInt32Value i = 8;
            int j = 8;

            if (monthlyReportView.Count > 0 || monthlyReportView != null)
            {
                foreach (var item in monthlyReportView)
                {
                    // Each item gets its own row at the current index: the first at row 8, the
                    // second at row 9, and so on.
                    Row row9 = new Row(){ RowIndex = i, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 15D, CustomHeight = true };

                    Cell cell36 = new Cell(){ CellReference = "A" + j.ToString(), StyleIndex = (UInt32Value)3U };
                    CellValue cellValue147 = new CellValue();
                    // ToOADate gives the date as a day serial number, which is how Excel stores
                    // dates. The invariant culture keeps the decimal separator a period on any
                    // machine locale. With no DataType the cell is read as a number, and style 3
                    // controls how it is shown.
                    cellValue147.Text = item.Recieved.ToOADate().ToString(CultureInfo.InvariantCulture);

                    cell36.Append(cellValue147);

                    // Columns B to F are marked as strings and get the item's text directly in the
                    // cell, instead of an index into the shared string table.
                    Cell cell37 = new Cell(){ CellReference = "B" + j.ToString(), StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                    CellValue cellValue148 = new CellValue();
                    cellValue148.Text = item.ClientName;

                    cell37.Append(cellValue148);

                    Cell cell38 = new Cell(){ CellReference = "C" + j.ToString(), StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                    CellValue cellValue149 = new CellValue();
                    cellValue149.Text = item.ProductName;

                    cell38.Append(cellValue149);

                    Cell cell39 = new Cell(){ CellReference = "D" + j.ToString(), StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                    CellValue cellValue150 = new CellValue();
                    cellValue150.Text = item.RepName;

                    cell39.Append(cellValue150);

                    Cell cell40 = new Cell(){ CellReference = "E" + j.ToString(), StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                    CellValue cellValue151 = new CellValue();
                    // SampleName is converted with ToString, unlike the other text fields, which
                    // are assigned as they are.
                    cellValue151.Text = item.SampleName.ToString();

                    cell40.Append(cellValue151);

                    Cell cell41 = new Cell(){ CellReference = "F" + j.ToString(), StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                    CellValue cellValue152 = new CellValue();
                    cellValue152.Text = item.SampleTypeName;

                    cell41.Append(cellValue152);

                    // Column G is typed as a number, so the text written from Result must parse as
                    // a number for the cell to read correctly.
                    Cell cell42 = new Cell(){ CellReference = "G" + j.ToString(), StyleIndex = (UInt32Value)1U, DataType = CellValues.Number };
                    CellValue cellValue153 = new CellValue();
                    cellValue153.Text = item.Result.ToString();

                    cell42.Append(cellValue153);

                    row9.Append(cell36);
                    row9.Append(cell37);
                    row9.Append(cell38);
                    row9.Append(cell39);
                    row9.Append(cell40);
                    row9.Append(cell41);
                    row9.Append(cell42);

                    // The row is appended right after the previous one, and both counters advance
                    // so the next item lands on the following row number.
                    sheetData1.Append(row9);
                    i += 1;
                    j += 1;
                }
            }
            else
            {
                // This branch writes one placeholder row at the current index with empty values.
                // Column E is typed as a number, and F and G use style 4 instead of style 1.
                Row row9 = new Row(){ RowIndex = i, Spans = new ListValue<StringValue>() { InnerText = "1:7" }, Height = 15D, CustomHeight = true };

                Cell cell36 = new Cell(){ CellReference = "A" + j, StyleIndex = (UInt32Value)3U };
                CellValue cellValue147 = new CellValue();
                cellValue147.Text = "";

                cell36.Append(cellValue147);

                Cell cell37 = new Cell(){ CellReference = "B" + j, StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                CellValue cellValue148 = new CellValue();
                cellValue148.Text = "";

                cell37.Append(cellValue148);

                Cell cell38 = new Cell(){ CellReference = "C" + j, StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                CellValue cellValue149 = new CellValue();
                cellValue149.Text = "";

                cell38.Append(cellValue149);

                Cell cell39 = new Cell(){ CellReference = "D" + j, StyleIndex = (UInt32Value)1U, DataType = CellValues.String };
                CellValue cellValue150 = new CellValue();
                cellValue150.Text = "";

                cell39.Append(cellValue150);

                Cell cell40 = new Cell(){ CellReference = "E" + j, StyleIndex = (UInt32Value)1U, DataType = CellValues.Number };
                CellValue cellValue151 = new CellValue();
                cellValue151.Text = "";

                cell40.Append(cellValue151);

                Cell cell41 = new Cell(){ CellReference = "F" + j, StyleIndex = (UInt32Value)4U };
                CellValue cellValue152 = new CellValue();
                cellValue152.Text = "";

                cell41.Append(cellValue152);

                Cell cell42 = new Cell(){ CellReference = "G" + j, StyleIndex = (UInt32Value)4U };
                CellValue cellValue153 = new CellValue();
                cellValue153.Text = "";

                cell42.Append(cellValue153);

                row9.Append(cell36);
                row9.Append(cell37);
                row9.Append(cell38);
                row9.Append(cell39);
                row9.Append(cell40);
                row9.Append(cell41);
                row9.Append(cell42);

                sheetData1.Append(row9);
                i += 1;
                j += 1;
            }
            // The footer takes two rows right after the last row written above. The first is an
            // empty spacer, and the second has a label in F and a count in G. This branch handles
            // an empty collection, where G is left blank.
            if (monthlyReportView.Count < 1 || monthlyReportView == null)
            {
                UInt32Value row1Index = i;
                int row1CellIndex = j;
                // The spacer row holds seven empty cells with style 1, keeping the style across A
                // to G without showing any text.
                Row NoSampleText = new Row() { RowIndex = row1Index, Spans = new ListValue<StringValue>() { InnerText = "1:7" } };

                Cell A1 = new Cell() { CellReference = "A" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                Cell A2 = new Cell() { CellReference = "B" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                Cell A3 = new Cell() { CellReference = "C" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                Cell A4 = new Cell() { CellReference = "D" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                Cell A5 = new Cell() { CellReference = "E" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                Cell A6 = new Cell() { CellReference = "F" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                Cell A7 = new Cell() { CellReference = "G" + row1CellIndex, StyleIndex = (UInt32Value)1U };

                NoSampleText.Append(A1);
                NoSampleText.Append(A2);
                NoSampleText.Append(A3);
                NoSampleText.Append(A4);
                NoSampleText.Append(A5);
                NoSampleText.Append(A6);
                NoSampleText.Append(A7);

                // The label row is the row after the spacer. Its RowIndex and cell references are
                // both one higher.
                UInt32Value row2Index = (UInt32Value)(row1Index + 1U);
                int row2CellIndex = row1CellIndex + 1;
                Row NoSampleText2 = new Row() { RowIndex = row2Index, Spans = new ListValue<StringValue>() { InnerText = "1:7" } };

                // Shared string index 9 is the label placed in column F of the footer in both
                // branches.
                Cell A8 = new Cell() { CellReference = "F" + row2CellIndex, StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
                CellValue cellValue154 = new CellValue();
                cellValue154.Text = "9";

                A8.Append(cellValue154);

                Cell A9 = new Cell() { CellReference = "G" + row2CellIndex, StyleIndex = (UInt32Value)1U };
                CellValue cellValue155 = new CellValue();
                cellValue155.Text = "";

                A9.Append(cellValue155);

                NoSampleText2.Append(A8);
                NoSampleText2.Append(A9);
                sheetData1.Append(NoSampleText);
                sheetData1.Append(NoSampleText2);
            }
            else
            {
                // With entries present, the footer layout matches the empty case, but G holds
                // NumberOfSamples as a number. With 3 entries, the data fills rows 8 to 10, the
                // spacer is row 11, and F12 and G12 hold the label and the count. NumberOfSamples
                // is a member of the class and is not counted from the collection here.
                UInt32Value noofsamplesindex1 = (UInt32Value)i;
                int noofsamplesindex2 = j;
                Row NoSampleText = new Row() { RowIndex = noofsamplesindex1, Spans = new ListValue<StringValue>() { InnerText = "1:7" } };

                Cell A1 = new Cell() { CellReference = "A" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                Cell A2 = new Cell() { CellReference = "B" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                Cell A3 = new Cell() { CellReference = "C" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                Cell A4 = new Cell() { CellReference = "D" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                Cell A5 = new Cell() { CellReference = "E" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                Cell A6 = new Cell() { CellReference = "F" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                Cell A7 = new Cell() { CellReference = "G" + noofsamplesindex2, StyleIndex = (UInt32Value)1U };

                NoSampleText.Append(A1);
                NoSampleText.Append(A2);
                NoSampleText.Append(A3);
                NoSampleText.Append(A4);
                NoSampleText.Append(A5);
                NoSampleText.Append(A6);
                NoSampleText.Append(A7);

                UInt32Value row2Index = (UInt32Value)(noofsamplesindex1 + 1U);
                int row2CellIndex = noofsamplesindex2 + 1;
                Row NoSampleText2 = new Row() { RowIndex = row2Index, Spans = new ListValue<StringValue>() { InnerText = "1:7" } };

                Cell A8 = new Cell() { CellReference = "F" + row2CellIndex, StyleIndex = (UInt32Value)1U, DataType = CellValues.SharedString };
                CellValue cellValue154 = new CellValue();
                cellValue154.Text = "9";

                A8.Append(cellValue154);

                Cell A9 = new Cell() { CellReference = "G" + row2CellIndex, StyleIndex = (UInt32Value)1U, DataType = CellValues.Number };
                CellValue cellValue155 = new CellValue();
                cellValue155.Text = NumberOfSamples.ToString();

                A9.Append(cellValue155);

                NoSampleText2.Append(A8);
                NoSampleText2.Append(A9);
                sheetData1.Append(NoSampleText);
                sheetData1.Append(NoSampleText2);
            }

            // Count is set to the number of MergeCell children appended below. It must be kept
            // equal to that number if merges are added or removed.
            MergeCells mergeCells1 = new MergeCells(){ Count = (UInt32Value)2U };
            // These merges cover the two heading rows, whose single values sit in A4 and A5.
            MergeCell mergeCell1 = new MergeCell(){ Reference = "A4:G4" };
            MergeCell mergeCell2 = new MergeCell(){ Reference = "A5:G5" };

            mergeCells1.Append(mergeCell1);
            mergeCells1.Append(mergeCell2);
            // The phonetic properties use font 0 with no conversion, which is the usual default
            // element Excel writes for a sheet.
            PhoneticProperties phoneticProperties1 = new PhoneticProperties(){ FontId = (UInt32Value)0U, Type = PhoneticValues.NoConversion };
            PageMargins pageMargins1 = new PageMargins(){ Left = 0.7D, Right = 0.7D, Top = 0.75D, Bottom = 0.75D, Header = 0.3D, Footer = 0.3D };
            // Prints landscape at 300 dpi. FitToHeight 0 sets no limit on pages down, so with
            // FitToPage on the sheet is fitted by width only. Id "rId1" must match a relationship
            // already present on worksheetPart1.
            PageSetup pageSetup1 = new PageSetup(){ PaperSize = (UInt32Value)9U, Scale = (UInt32Value)97U, FitToHeight = (UInt32Value)0U, Orientation = OrientationValues.Landscape, HorizontalDpi = (UInt32Value)300U, VerticalDpi = (UInt32Value)300U, Id = "rId1" };
            // "rId2" must match the id of a drawing part related to worksheetPart1. Otherwise the
            // worksheet points to a missing target.
            Drawing drawing10 = new Drawing(){ Id = "rId2" };

            // The schema fixes the order of worksheet children: properties, dimension, views,
            // format, columns, data, merges, phonetic properties, margins, page setup, drawing.
            // Appending them out of order produces a file Excel reports as damaged.
            worksheet2.Append(sheetProperties1);
            worksheet2.Append(sheetDimension1);
            worksheet2.Append(sheetViews1);
            worksheet2.Append(sheetFormatProperties1);
            worksheet2.Append(columns1);
            worksheet2.Append(sheetData1);
            worksheet2.Append(mergeCells1);
            worksheet2.Append(phoneticProperties1);
            worksheet2.Append(pageMargins1);
            worksheet2.Append(pageSetup1);
            worksheet2.Append(drawing10);

            // Assigning the new Worksheet replaces whatever root element the part held before.
            worksheetPart1.Worksheet = worksheet2;
        }
        #endregion
    }
}
