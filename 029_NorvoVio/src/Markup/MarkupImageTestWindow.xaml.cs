using System.Windows;
using System.Windows.Controls;


namespace NorvoVio.Markup
{
    /// <summary>
    /// Interaction logic for MarkupImageTestWindow.xaml
    /// </summary>
    public partial class MarkupImageTestWindow : Window
    {
        /// <summary>
        /// A plain Window, and the constructor does no setup.
        /// </summary>
        public MarkupImageTestWindow()
        {
        }

       
    }
}
