/*
 * Backs a window for adding drench samples to a lab. The view model is created only once the
 * window has loaded, using the lab id kept from the constructor. The window closes itself when the
 * view model raises SamplesAdded. Closing hands the window to the change-tracking helper, and
 * Closed removes this window's own handlers, unsubscribes from the view model, disposes it and
 * clears the data context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class AddDrenchSmartSampleWindow : CysavelWindow
    {
        /// <summary>
        /// Held only so that Loaded can build the view model; it is not read anywhere else.
        /// </summary>
        private int labId;
        /// <summary>
        /// Stays null until Loaded has run, and is set back to null in Closed.
        /// </summary>
        private AddDrenchSmartSamplesViewModel vm;

        public AddDrenchSmartSampleWindow(int labId)
        {
            InitializeComponent();
            this.labId = labId;

            this.Loaded += AddDrenchSmartSampleWindow_Loaded;
            this.Closed += AddDrenchSmartSampleWindow_Closed;
            this.Closing += AddDrenchSmartSampleWindow_Closing;
        }

        private void AddDrenchSmartSampleWindow_Closing(object sender, CancelEventArgs e)
        {
            // Nothing here sets e.Cancel, so this window never blocks its own close.
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
        }

        private void AddDrenchSmartSampleWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= AddDrenchSmartSampleWindow_Loaded;
            this.Closed -= AddDrenchSmartSampleWindow_Closed;
            this.Closing -= AddDrenchSmartSampleWindow_Closing;

            // vm is still null if the window closes before Loaded has run, and cleanup is skipped
            // in that case.
            if (vm != null)
            {
                vm.SamplesAdded -= vm_SamplesAdded;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void AddDrenchSmartSampleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddDrenchSmartSamplesViewModel(labId);
            vm.SamplesAdded += vm_SamplesAdded;
            this.DataContext = vm;
        }

        private void vm_SamplesAdded(object sender, EventArgs e)
        {
            // This close still runs the Closing handler above.
            this.Close();
        }
    }
}
