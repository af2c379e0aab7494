/*
 * Shows a ViewDrenchSmartSamplesViewModel for the lab ID passed in, built on Loaded and bound as
 * the DataContext. The window closes on either of two view model events, AddingDSSamples or
 * LabelsPrinted, and also when the user closes it, after the focused field is committed. On
 * Closed, it removes its own three handlers and both view model subscriptions, then disposes the
 * view model and clears the DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for ViewDrenchSmartSampleWindow.xaml
    /// </summary>
    public partial class ViewDrenchSmartSampleWindow
    {
        private int labId;
        private ViewDrenchSmartSamplesViewModel vm;

        public ViewDrenchSmartSampleWindow(int labId)
        {
            InitializeComponent();

            this.labId = labId;

            Loaded += ViewDrenchSmartSampleWindow_Loaded;

            Closed += ViewDrenchSmartSampleWindow_Closed;

            Closing += ViewDrenchSmartSampleWindow_Closing;
        }

        private void ViewDrenchSmartSampleWindow_Closing(object sender, CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
        }

        private void ViewDrenchSmartSampleWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= ViewDrenchSmartSampleWindow_Loaded;

            Closed -= ViewDrenchSmartSampleWindow_Closed;

            Closing -= ViewDrenchSmartSampleWindow_Closing;

            if (vm != null)
            {
                // Each subscription made in Loaded has a matching removal here, before Dispose.
                vm.AddingDSSamples -= vm_AddingDSSamples;
                vm.LabelsPrinted -= vm_LabelsPrinted;

                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void ViewDrenchSmartSampleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ViewDrenchSmartSamplesViewModel(labId);

            vm.AddingDSSamples += vm_AddingDSSamples;
            vm.LabelsPrinted += vm_LabelsPrinted;

            DataContext = vm;
        }

        /// <summary>
        /// Close raises Closing and then Closed, so the focused field is committed first and the
        /// view model is disposed afterwards.
        /// </summary>
        private void vm_LabelsPrinted(object sender, EventArgs e)
        {
            Close();
        }

        private void vm_AddingDSSamples(object sender, EventArgs e)
        {
            Close();
        }
    }
}
