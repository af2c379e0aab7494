// Stand-in for Syncfusion.Windows.Shared.ChromelessWindow (not served): a plain WPF window; the
// custom title bar styling of the real control is not rebuilt.
using System.Windows;

namespace Syncfusion.Windows.Shared
{
    public class ChromelessWindow : Window
    {
        /// <summary>
        /// Whether the window keeps the system title bar; this stand-in always does.
        /// </summary>
        public bool UseNativeChrome { get; set; }
    }
}
