// Stand-in for mshtml.IHTMLDocument2 from the Microsoft.mshtml interop assembly: the HTML
// document of a WebBrowser control, called late-bound through IDispatch by member name.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        bool execCommand(string cmdID, bool showUI, object value);
    }
}
