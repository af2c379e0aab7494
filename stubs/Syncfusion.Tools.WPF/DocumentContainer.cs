// Stand-in for Syncfusion.Windows.Tools.Controls.DocumentContainer (not served): a plain content
// host; the MDI maximized flag is kept but there is only one document to show.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class DocumentContainer : ContentControl
    {
        public static readonly DependencyProperty IsInMDIMaximizedStateProperty =
            DependencyProperty.Register("IsInMDIMaximizedState", typeof(bool), typeof(DocumentContainer), new PropertyMetadata(false));

        public bool IsInMDIMaximizedState
        {
            get { return (bool)GetValue(IsInMDIMaximizedStateProperty); }
            set { SetValue(IsInMDIMaximizedStateProperty, value); }
        }
    }
}
