/*
 * Window code-behind that closes the window when comments_Close runs and, once closed, removes its
 * own Closed handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;

namespace NorvoVio.Markup
{
    /// <summary>
    /// Interaction logic for ViewSampleCommentsWindow.xaml
    /// </summary>
    public partial class ViewSampleCommentsWindow : CysavelWindow
    {
        public ViewSampleCommentsWindow()
        {
            InitializeComponent();
            this.Closed += ViewSampleCommentsWindow_Closed;

        }

        /// <summary>
        /// Matches the (object, EventArgs) handler shape, so any plain event can close this window,
        /// which then raises Closed.
        /// </summary>
        private void comments_Close(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ViewSampleCommentsWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= ViewSampleCommentsWindow_Closed;
        }

    }
}
