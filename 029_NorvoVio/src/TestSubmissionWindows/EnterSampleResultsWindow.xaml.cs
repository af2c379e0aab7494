/*
 * Backs a window for entering results for one sample. The view model is created, subscribed and
 * given the sample id in the constructor, and bound at Loaded. Its CloseView event closes the
 * window, and Closed unsubscribes and disposes it.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class EnterSampleResultsWindow : CysavelWindow
    {
        private EnterSampleResultsViewModel vm;

        public EnterSampleResultsWindow(int sampleId)
        {
            InitializeComponent();

            this.Loaded += EnterSampleResultsWindow_Loaded;
            this.Closed += EnterSampleResultsWindow_Closed;

            vm = new EnterSampleResultsViewModel();
            // Subscribed before EnterSampleResults is called, so a CloseView raised during that
            // call already reaches this window.
            vm.CloseView += vm_CloseView;
            vm.EnterSampleResults(sampleId);
        }

        private void EnterSampleResultsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
        }

        private void EnterSampleResultsWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EnterSampleResultsWindow_Loaded;
            this.Closed -= EnterSampleResultsWindow_Closed;

            // vm is set in the constructor, so cleanup runs on the first Closed.
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
