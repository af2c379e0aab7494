/*
 * Closes itself when comments_Close runs. The Closed handler only unhooks itself, so a closed
 * window keeps no subscription of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RalreTra.Controls;
using RalreTra.Shared;

namespace MarkupWindowLibrary
{
    /// <summary>
    /// Interaction logic for View Sample Comments Window
    /// </summary>
    public partial class ViewSampleCommentsWindow : CysavelWindow
    {
        public ViewSampleCommentsWindow()
        {
            InitializeComponent();
            // The handler removes itself on Closed, which pairs this subscription with its
            // release.
            this.Closed += ViewSampleCommentsWindow_Closed;
        }

        private void comments_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ViewSampleCommentsWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= ViewSampleCommentsWindow_Closed;
        }
    }
}
