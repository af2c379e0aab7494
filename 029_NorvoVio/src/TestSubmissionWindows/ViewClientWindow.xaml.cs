/*
 * Displays a ViewClientViewModel for the lab ID given at construction, created when the window
 * loads. Before closing, it commits the focused field, and it never cancels the close. On Closed,
 * all three window handlers are removed, the view model is disposed and the DataContext is
 * cleared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for ViewClientWindow.xaml
    /// </summary>
    public partial class ViewClientWindow
    {
        private int _labId;
        private ViewClientViewModel vm;

        public ViewClientWindow(int labId)
        {
            // Stored before InitializeComponent and used only in Loaded to build the view model.
            _labId = labId;

            InitializeComponent();
            Loaded += ViewClientWindow_Loaded;

            Closed += ViewClientWindow_Closed;

            Closing += ViewClientWindow_Closing;
        }

        private void ViewClientWindow_Closing(object sender, CancelEventArgs e)
        {
            // e.Cancel is left untouched, so the close always goes ahead after the focused field
            // is committed.
            ChangeTrackingHelper.CommitFocusedField(this);
        }

        private void ViewClientWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= ViewClientWindow_Loaded;

            Closed -= ViewClientWindow_Closed;

            Closing -= ViewClientWindow_Closing;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void ViewClientWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ViewClientViewModel(_labId);
            DataContext = vm;
        }
    }
}
