// Stand-in for Syncfusion.Pdf.Barcode.PdfCode128Barcode (Syncfusion PDF library, not served):
// the members the label printers call. The bars are drawn by ZXing.Net's Code 128 writer.
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Syncfusion.Pdf.Barcode
{
    /// <summary>
    /// Where the human-readable text goes relative to the bars.
    /// </summary>
    public enum TextLocation
    {
        None,
        Top,
        Bottom
    }

    public class PdfCode128Barcode
    {
        public string Text { get; set; }

        /// <summary>
        /// Height of the bars in points (1/72 inch).
        /// </summary>
        public float BarHeight { get; set; } = 40f;

        public TextLocation TextDisplayLocation { get; set; } = TextLocation.Bottom;

        /// <summary>
        /// The barcode as a black-on-white image, one pixel per module, BarHeight pixels high
        /// (plus room for the text unless TextDisplayLocation is None).
        /// </summary>
        public Image ToImage()
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    Height = (int)BarHeight,
                    Width = 1,
                    Margin = 0,
                    PureBarcode = TextDisplayLocation == TextLocation.None
                }
            };
            return writer.Write(Text ?? string.Empty);
        }
    }
}
