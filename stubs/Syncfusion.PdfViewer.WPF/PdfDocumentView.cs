// Stand-in for the Syncfusion PDF viewer controls (a renderer, not served): the members the lab
// program calls. A loaded document is kept as bytes and the control says that no preview is
// rendered; printing hands on an empty document.
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Syncfusion.Windows.PdfViewer
{
    public class PdfDocumentView : ContentControl
    {
        private byte[] document;

        public PdfDocumentView()
        {
            Content = new TextBlock { Text = "PDF preview is not available.", Margin = new System.Windows.Thickness(10) };
        }

        /// <summary>
        /// The loaded PDF, or null when nothing is loaded.
        /// </summary>
        public byte[] Document
        {
            get { return document; }
        }

        public double ZoomPercentage { get; private set; } = 100;

        public void ZoomTo(int zoomPercentage)
        {
            ZoomPercentage = zoomPercentage;
        }

        public void Load(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                document = copy.ToArray();
            }
        }

        public void Load(string filePath)
        {
            document = File.ReadAllBytes(filePath);
        }

        public void Unload()
        {
            document = null;
        }

        /// <summary>
        /// Pages to print; the stand-in renders none.
        /// </summary>
        public IDocumentPaginatorSource PrintDocument
        {
            get { return new FixedDocument(); }
        }
    }

    public class PdfViewerControl : PdfDocumentView
    {
    }
}
