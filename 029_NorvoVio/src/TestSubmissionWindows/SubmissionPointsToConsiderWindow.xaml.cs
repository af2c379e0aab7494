/*
 * Keeps no view model field. LoadSubmissionPointsToConsider builds a
 * SubmissionPointsToConsiderViewModel for a lab, loads it and sets it as the DataContext. Closed
 * reads the view model back from the DataContext to unhook and dispose it. The window closes when
 * the view model raises Close.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for SubmissionPointsToConsiderWindow.xaml
    /// </summary>
    public partial class SubmissionPointsToConsiderWindow
    {
        /// <summary>
        /// The window has no data until this is called, because the Loaded handler does nothing.
        /// </summary>
        public void LoadSubmissionPointsToConsider(int labId)
        {
            var vm = new SubmissionPointsToConsiderViewModel();

            vm.LoadInformation(labId);

            vm.Close += vm_Close;

            DataContext = vm;
        }

        public SubmissionPointsToConsiderWindow()
        {
            InitializeComponent();
            
            Closed += Window_Closed;
            Loaded += SubmissionPointsToConsiderWindow_Loaded;
        }

        /// <summary>
        /// Empty; all loading happens in LoadSubmissionPointsToConsider.
        /// </summary>
        private void SubmissionPointsToConsiderWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void vm_Close(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Closed -= Window_Closed;

            // If LoadSubmissionPointsToConsider was never called, DataContext is null and the
            // check below skips the cleanup.
            var vm = (SubmissionPointsToConsiderViewModel) DataContext;

            if (vm != null)
            {
                vm.Close -= vm_Close;

                vm.Dispose();

                DataContext = null;
            }
        }
    }
}
