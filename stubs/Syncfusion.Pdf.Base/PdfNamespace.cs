// Stand-in for the Syncfusion.Pdf namespace of Syncfusion.Pdf.Base (imported by the staff
// report view model, which uses no type from it).
namespace Syncfusion.Pdf
{
    internal static class PdfNamespace
    {
    }
}
