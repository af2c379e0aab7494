/*
 * Shows a ViewRepresentativeViewModel for the representative ID given at construction, created
 * when the window loads. Closing commits the focused field and never cancels. On Closed, the
 * window removes its Loaded, Closed and Closing handlers, disposes the view model and clears the
 * DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for ViewRepresentativeWindow.xaml
    /// </summary>
    public partial class ViewRepresentativeWindow
    {
        private int _repId;
        private ViewRepresentativeViewModel vm;

        public ViewRepresentativeWindow(int repId)
        {
            // Set before InitializeComponent and read once, in Loaded.
            _repId = repId;

            InitializeComponent();
            
            Loaded += ViewRepresentativeWindow_Loaded;
            
            Closed += ViewRepresentativeWindow_Closed;

            Closing += ViewRepresentativeWindow_Closing;
        }

        private void ViewRepresentativeWindow_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close attempt and leaves e.Cancel untouched, so the window always
            // closes.
            ChangeTrackingHelper.CommitFocusedField(this);
        }

        private void ViewRepresentativeWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= ViewRepresentativeWindow_Loaded;

            Closed -= ViewRepresentativeWindow_Closed;

            Closing -= ViewRepresentativeWindow_Closing;

            // vm stays null if the window closed before Loaded, so there is nothing to dispose
            // then.
            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void ViewRepresentativeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ViewRepresentativeViewModel(_repId);
            DataContext = vm;
        }
    }
}
