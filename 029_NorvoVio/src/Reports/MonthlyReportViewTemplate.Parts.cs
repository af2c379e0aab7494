/*
 * Builds the fixed parts of the monthly report workbook with the Open XML SDK. These are a
 * worksheet drawing that anchors one logo picture over the top rows, the picture and
 * printer-settings bytes decoded from base64 fields, a shared string table of header labels and
 * report text, and the package metadata. Each Generate method fills a part object passed in by the
 * caller, so that part must already exist in the package before the method runs. The image and
 * printer-settings methods both turn their embedded text into a stream through
 * GetBinaryDataStream. The string table reads the report's company, service, date range and sample
 * count, so those values must be set before it runs.
 */
using System;
using System.IO;
using System.Xml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using ap = DocumentFormat.OpenXml.ExtendedProperties;
using op = DocumentFormat.OpenXml.CustomProperties;
using vt = DocumentFormat.OpenXml.VariantTypes;
using a = DocumentFormat.OpenXml.Drawing;
using dsp = DocumentFormat.OpenXml.Drawing.Diagrams;
using pic = DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using NorvoVio.Models;

namespace NorvoVio.Reports
{
    partial class MonthlyReportViewTemplate
    {

        #region Fields
        /// <summary>
        /// Base64 text of the picture bytes that GenerateImagePart1Content writes into the image
        /// part unchanged; replacing the logo means replacing this whole string with the base64 of
        /// the new image file.
        /// </summary>
        private string imagePart1Data = "iVBORw0KGgoAAAANSUhEUgAAAPYAAABuCAYAAAA6IslaAAAACXBIWXMAAC4jAAAuIwF4pT92AAAEjElEQVR42u2dz2vUVxTFz02rIiXtomu15oeLokVdVgpVQUG7NKIttlKpIGJBF/1DKrSblkjBRbVCT4ioBVHxJ3RR6A9KRVC7kKyU8Wfoxxtmh3vffA04qe/dH98eAjaceXl33ntzzr33H3+El5TuBylR++Pb+yeaVEmQEgQdSZMSRH+AAAGCBAe+6t9l66PjYMo1gf2/y/blFwADT+OPb0Ssj3ISNRjgwFfywc5BiErpD7Bg3wHM+gWgI/3e3WDArwAZ2xSsd/mR5AHgDsDB2uej/Y8gIGADnCgw2CUAPToZjSlHK98h90YzAI8EWqngwNcBM38AvPa5kwfJehwg1MqErIO9GSDgSUntAFJ5DByZsz5JThdNdU3GKrAKsD5N2W7ByaLZXykAPGhRdkx28B34FqBfrKx7m39lkKTFADeZnQMYr9WJV4AovokFO+b+9FhEUTxovqsFa+Eg2f6msW4AfOcK2rfGrA+QfQiASaEcAWevZIdbBAzgmRT2FYA1JP/0S+PzBsBl4R8nA3aW7MsCAv4BMNsCsOIiep73JSAvt4jWtsKrxg81Q/ZVAD0AjKF4wC8AhgFskeI/9Ag4AqBfipsDsF6KvQpgAkBXLmAH/QWIVkw2zEaixKclQIfm4xYC9sIBpEB/AVIAuCF1TgE4IkCrASaE6wZgFYAOAPak6hoAdkv2Z0XwPwLMfK2wiAk/u1SG7FVrBu59gA+by1vLAnYEAL4LACIA4KsGQB7GUX9CAeYhwHMB8GcLwKwAWC3AmQXFORA0OGW4laeGwidQfwZICWBYgF+eO1mJtwBMArgCoDOl/iUAVwGsA9ABoAtARoofAuin1AdjO4nztaAyaqsqegaAGQDHADhBNiNS/EpqbKK+a9MA7aCHt6mlLAsLQ40WYfomVn+E+rhURRCAf5LL/AugT5B82aLe4Cv1roI9mNCmAUB/4mPexg7Q1VJXAXA7oSU6sc09wL+FAxxMaMduAS56pFrD/LdbMLXDw8xUi3XPKNcW/xY6xWvhUdgFfNB61peJDOFqi7p9CHjtKTxtJR8JIt0SWpUwig2pfwvAKolSClfQKUjXt4g2WdpYR4RfdQC2iHAnrM+oBGkFyEeJQB6A7IJ8lN0AdgG4JC8NrACo1nz6DMDpBOZYBvAWgEoC0z8BuA7gZIJ5xuEMwEJb0VZkK9qKAG6qP7fFKAhAb+12Xvg74+qPar74LQCPBPD7BpZ0CkAuQP8loLj9QWOL5XshCf/GDIADsdvEA9zo1m3eJ3AHaQp4qNVwBcCnft/SBeA9AMcBvA5B5a7YlX4JwLsAJgN84g8A3fIi95YA/v8i5SXuhQL8/wB2nbMJNdX77QAAAABJRU5ErkJggg==";
        /// <summary>
        /// Base64 text of the printer-settings blob that
        /// GenerateSpreadsheetPrinterSettingsPart1Content writes as-is into its part; nothing in
        /// this class reads or edits its contents.
        /// </summary>
        private string spreadsheetPrinterSettingsPart1Data = "AAEAAA//////AQAAAAAAAAABACGtwac0eS4AgBhrnf183AH2CABQAQAAWAIAAAABAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAQBAAA";
        #endregion
        #region Parts
        /// <summary>
        /// Builds the worksheet drawing as a tree bottom-up: the markers, picture properties, fill
        /// and shape properties are created first, then appended into the anchor, which goes into
        /// the drawing root assigned to the part at the end.
        /// </summary>
        private void GenerateDrawingsPart1Content(DrawingsPart drawingsPart1)
        {
            DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing worksheetDrawing1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing();
            // Declaring the xdr and a prefixes on the root makes the serialized XML use those
            // prefixes for the spreadsheet-drawing and main DrawingML namespaces instead of
            // generated ones.
            worksheetDrawing1.AddNamespaceDeclaration("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
            worksheetDrawing1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            // With no editAs attribute a two-cell anchor uses the default twoCell mode, so the
            // picture moves and resizes along with the cells under its from and to markers.
            DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor twoCellAnchor1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor();

            DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker fromMarker1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker();
            DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId columnId1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId();
            // Column and row ids are zero-based, so column 3 is column D and row 0 is the first
            // row.
            columnId1.Text = "3";
            DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset columnOffset1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset();
            columnOffset1.Text = "0";
            DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId rowId1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId();
            rowId1.Text = "0";
            DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset rowOffset1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset();
            // Offsets are in EMUs at 12700 per point, so 152400 places the picture's top edge 12
            // points below the top of the first row.
            rowOffset1.Text = "152400";

            fromMarker1.Append(columnId1);
            fromMarker1.Append(columnOffset1);
            fromMarker1.Append(rowId1);
            fromMarker1.Append(rowOffset1);

            DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker toMarker1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker();
            DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId columnId2 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnId();
            // The bottom-right corner sits in column G (index 6), 590550 EMU (46.5 pt) in, and in
            // the third row (index 2), 361950 EMU (28.5 pt) down.
            columnId2.Text = "6";
            DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset columnOffset2 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ColumnOffset();
            columnOffset2.Text = "590550";
            DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId rowId2 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowId();
            rowId2.Text = "2";
            DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset rowOffset2 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.RowOffset();
            rowOffset2.Text = "361950";

            toMarker1.Append(columnId2);
            toMarker1.Append(columnOffset2);
            toMarker1.Append(rowId2);
            toMarker1.Append(rowOffset2);

            DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture picture1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture();

            DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties nonVisualPictureProperties1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties();
            // The drawing object id must be unique among objects in this drawing part; the name is
            // what a spreadsheet application shows for the picture in its selection list.
            DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties nonVisualDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties() { Id = (UInt32Value)1025U, Name = "FECPAK logo- high res" };

            DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties nonVisualPictureDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties();
            // These locks ask the editing application to keep the picture's aspect ratio when
            // resized and to leave its arrowhead settings alone.
            DocumentFormat.OpenXml.Drawing.PictureLocks pictureLocks1 = new DocumentFormat.OpenXml.Drawing.PictureLocks() { NoChangeAspect = true, NoChangeArrowheads = true };

            nonVisualPictureDrawingProperties1.Append(pictureLocks1);

            nonVisualPictureProperties1.Append(nonVisualDrawingProperties1);
            nonVisualPictureProperties1.Append(nonVisualPictureDrawingProperties1);

            DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill blipFill1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill();

            // Embed must equal the relationship id under which the image part is linked from this
            // drawings part, or the picture renders as a broken image; the print compression state
            // marks the image as intended for printing quality.
            DocumentFormat.OpenXml.Drawing.Blip blip1 = new DocumentFormat.OpenXml.Drawing.Blip() { Embed = "rId1", CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print };
            // The r prefix is declared here because Embed serializes as the r:embed attribute in
            // the relationships namespace.
            blip1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            // An empty source rectangle uses the whole image, and the stretch with an empty fill
            // rectangle scales it to fill the entire picture frame.
            DocumentFormat.OpenXml.Drawing.SourceRectangle sourceRectangle1 = new DocumentFormat.OpenXml.Drawing.SourceRectangle();

            DocumentFormat.OpenXml.Drawing.Stretch stretch1 = new DocumentFormat.OpenXml.Drawing.Stretch();
            DocumentFormat.OpenXml.Drawing.FillRectangle fillRectangle1 = new DocumentFormat.OpenXml.Drawing.FillRectangle();

            stretch1.Append(fillRectangle1);

            blipFill1.Append(blip1);
            blipFill1.Append(sourceRectangle1);
            blipFill1.Append(stretch1);

            // Gray black-and-white mode controls how the picture renders when output in black and
            // white, such as grayscale printing.
            DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties shapeProperties1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties() { BlackWhiteMode = DocumentFormat.OpenXml.Drawing.BlackWhiteModeValues.Gray };

            DocumentFormat.OpenXml.Drawing.Transform2D transform2D1 = new DocumentFormat.OpenXml.Drawing.Transform2D();
            // Positions and sizes are in EMUs: the offset is 378.75 pt across and 12 pt down, and
            // the extents are 261 by 48 pt; for a two-cell anchor the cell markers govern where
            // the picture is placed.
            DocumentFormat.OpenXml.Drawing.Offset offset1 = new DocumentFormat.OpenXml.Drawing.Offset() { X = 4810125L, Y = 152400L };
            DocumentFormat.OpenXml.Drawing.Extents extents1 = new DocumentFormat.OpenXml.Drawing.Extents() { Cx = 3314700L, Cy = 609600L };

            transform2D1.Append(offset1);
            transform2D1.Append(extents1);

            DocumentFormat.OpenXml.Drawing.PresetGeometry presetGeometry1 = new DocumentFormat.OpenXml.Drawing.PresetGeometry() { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle };
            DocumentFormat.OpenXml.Drawing.AdjustValueList adjustValueList1 = new DocumentFormat.OpenXml.Drawing.AdjustValueList();

            presetGeometry1.Append(adjustValueList1);

            DocumentFormat.OpenXml.Drawing.NoFill noFill1 = new DocumentFormat.OpenXml.Drawing.NoFill();

            // A 9525 EMU width is 0.75 pt, but with the line's NoFill the outline is not drawn.
            DocumentFormat.OpenXml.Drawing.Outline outline1 = new DocumentFormat.OpenXml.Drawing.Outline() { Width = 9525 };
            DocumentFormat.OpenXml.Drawing.NoFill noFill2 = new DocumentFormat.OpenXml.Drawing.NoFill();
            // Miter limits are expressed in thousandths of a percent, so 800000 is 800 percent.
            DocumentFormat.OpenXml.Drawing.Miter miter1 = new DocumentFormat.OpenXml.Drawing.Miter() { Limit = 800000 };
            DocumentFormat.OpenXml.Drawing.HeadEnd headEnd1 = new DocumentFormat.OpenXml.Drawing.HeadEnd();
            DocumentFormat.OpenXml.Drawing.TailEnd tailEnd1 = new DocumentFormat.OpenXml.Drawing.TailEnd();

            outline1.Append(noFill2);
            outline1.Append(miter1);
            outline1.Append(headEnd1);
            outline1.Append(tailEnd1);

            shapeProperties1.Append(transform2D1);
            shapeProperties1.Append(presetGeometry1);
            shapeProperties1.Append(noFill1);
            shapeProperties1.Append(outline1);

            picture1.Append(nonVisualPictureProperties1);
            picture1.Append(blipFill1);
            picture1.Append(shapeProperties1);
            // The anchor schema requires an empty clientData element after the drawn object.
            DocumentFormat.OpenXml.Drawing.Spreadsheet.ClientData clientData1 = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ClientData();

            // The schema fixes this order inside a two-cell anchor: from marker, to marker, the
            // object, then clientData; appending in another order produces XML that does not
            // conform to it.
            twoCellAnchor1.Append(fromMarker1);
            twoCellAnchor1.Append(toMarker1);
            twoCellAnchor1.Append(picture1);
            twoCellAnchor1.Append(clientData1);

            worksheetDrawing1.Append(twoCellAnchor1);

            // Assigning the root element makes it the part's content that is written out when the
            // package is saved.
            drawingsPart1.WorksheetDrawing = worksheetDrawing1;
        }

        /// <summary>
        /// Decodes the embedded base64 image into a stream and copies it into the image part.
        /// </summary>
        private void GenerateImagePart1Content(ImagePart imagePart1)
        {
            System.IO.Stream data = GetBinaryDataStream(imagePart1Data);
            imagePart1.FeedData(data);
            // FeedData has already copied the bytes into the part by this point, so the in-memory
            // stream can be closed.
            data.Close();
        }

        /// <summary>
        /// Writes the decoded printer-settings bytes into their part in the same way as the image.
        /// </summary>
        private void GenerateSpreadsheetPrinterSettingsPart1Content(SpreadsheetPrinterSettingsPart spreadsheetPrinterSettingsPart1)
        {
            System.IO.Stream data = GetBinaryDataStream(spreadsheetPrinterSettingsPart1Data);
            spreadsheetPrinterSettingsPart1.FeedData(data);
            data.Close();
        }

        /// <summary>
        /// Shared strings are referenced from cells by their zero-based position, so the append
        /// order below fixes each string's index: 0 is the title, 1 the date range, 2 to 9 the
        /// column and total labels, and 10 the sample count.
        /// </summary>
        private void GenerateSharedStringTablePart1Content(SharedStringTablePart sharedStringTablePart1)
        {
            DocumentFormat.OpenXml.Spreadsheet.SharedStringTable sharedStringTable1 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringTable() { Count = (UInt32Value)15U, UniqueCount = (UInt32Value)15U };
            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem1 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text1 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            // String concatenation turns a null CompanyName or ServiceName into empty text, but a
            // null Company or ServiceType throws NullReferenceException.
            text1.Text = "Monthly Report - "+Company.CompanyName+" "+ServiceType.ServiceName;
            sharedStringItem1.Append(text1);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem2 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text2 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            // The "dd MMMM yyyy" format pads the day to two digits and writes the full month name
            // in the current culture, so the range text depends on the culture of the thread that
            // runs this.
            text2.Text = From.ToString("dd MMMM yyyy")+" to "+To.ToString("dd MMMM yyyy");
            sharedStringItem2.Append(text2);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem3 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text3 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text3.Text = "Date Received";
            sharedStringItem3.Append(text3);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem4 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text4 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text4.Text = "Client";
            sharedStringItem4.Append(text4);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem5 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text5 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text5.Text = "Product";
            sharedStringItem5.Append(text5);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem6 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text6 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text6.Text = "Rep";
            sharedStringItem6.Append(text6);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem7 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text7 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text7.Text = "Sample Name";
            sharedStringItem7.Append(text7);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem8 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text8 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text8.Text = "Sample Type";
            sharedStringItem8.Append(text8);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem9 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text9 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text9.Text = "Results";
            sharedStringItem9.Append(text9);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem10 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text10 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            text10.Text = "Number of Samples";
            sharedStringItem10.Append(text10);

            DocumentFormat.OpenXml.Spreadsheet.SharedStringItem sharedStringItem11 = new DocumentFormat.OpenXml.Spreadsheet.SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text text11 = new DocumentFormat.OpenXml.Spreadsheet.Text();
            // The count is stored as shared text, so a cell that refers to it holds a string
            // rather than a number a formula can add up.
            text11.Text = NumberOfSamples.ToString();
            sharedStringItem11.Append(text11);

            sharedStringTable1.Append(sharedStringItem1);
            sharedStringTable1.Append(sharedStringItem2);
            sharedStringTable1.Append(sharedStringItem3);
            sharedStringTable1.Append(sharedStringItem4);
            sharedStringTable1.Append(sharedStringItem5);
            sharedStringTable1.Append(sharedStringItem6);
            sharedStringTable1.Append(sharedStringItem7);
            sharedStringTable1.Append(sharedStringItem8);
            sharedStringTable1.Append(sharedStringItem9);
            sharedStringTable1.Append(sharedStringItem10);
            sharedStringTable1.Append(sharedStringItem11);

            // The string table becomes this part's root; cells that refer to shared strings by
            // index resolve against it.
            sharedStringTablePart1.SharedStringTable = sharedStringTable1;
        }
        #endregion

        #region Setting partProperties

        /// <summary>
        /// Writes fixed author, creation, modification and last-printed metadata into the package
        /// core properties, whatever the report's own dates are.
        /// </summary>
        private void SetPackageProperties(OpenXmlPackage document)
        {
            document.PackageProperties.Creator = "Report Author";
            // RoundtripKind keeps the trailing Z, so the parsed DateTime has Kind Utc instead of
            // being shifted to local time.
            document.PackageProperties.Created = System.Xml.XmlConvert.ToDateTime("2011-03-01T00:04:13Z", System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
            document.PackageProperties.Modified = System.Xml.XmlConvert.ToDateTime("2013-05-16T22:58:16Z", System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
            document.PackageProperties.LastModifiedBy = "Report Author";
            document.PackageProperties.LastPrinted = System.Xml.XmlConvert.ToDateTime("2013-05-01T04:10:28Z", System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
        }

        #endregion

        #region Generate data streams for Parts and Embedded Objects

        // Creates a System.IO.Stream object from a base64 string, used for the binary parts.
        private System.IO.Stream GetBinaryDataStream(string base64String)
        {
            // Convert.FromBase64String throws FormatException if the text is not valid base64; the
            // returned MemoryStream wraps the decoded bytes and the caller is responsible for
            // closing it.
            return new System.IO.MemoryStream(System.Convert.FromBase64String(base64String));
        }
        #endregion
    }

}
