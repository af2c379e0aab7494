/*
 * Backs a window that records a rejection reason. After constructing it, the caller chooses what
 * is rejected by calling RejectAll(labId) or RejectSingle(sampleId), which forward to the view
 * model created in the constructor. The view model's Close event closes the window. Cleanup
 * unsubscribes through the DataContext instead of the vm field.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class AddRejectedReasonWindow : CysavelWindow
    {
        private RejectSampleViewModel vm;

        public AddRejectedReasonWindow()
        {
            InitializeComponent();

            vm = new RejectSampleViewModel();
            this.Closed += AddRejectedReasonWindow_Closed;
            this.Loaded += AddRejectedReasonWindow_Loaded;

            // vm was assigned just above, so this check always passes.
            if (vm != null)
            {
                vm.Close += vm_Close;
            }
        }

        /// <summary>
        /// Callable any time after construction, because vm exists from the constructor onward.
        /// </summary>
        public void RejectAll(int labId)
        {
            vm.RejectAll(labId);
        }

        public void RejectSingle(int sampleId)
        {
            vm.RejectSingle(sampleId);
        }

        private void AddRejectedReasonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
        }

        private void vm_Close(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AddRejectedReasonWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= AddRejectedReasonWindow_Closed;
            this.Loaded -= AddRejectedReasonWindow_Loaded;

            // DataContext is set only at Loaded, and the cast assumes it still holds the
            // RejectSampleViewModel bound there.
            if (this.DataContext != null)
            {
                ((RejectSampleViewModel)this.DataContext).Close -= vm_Close;
                this.DataContext = null;
            }
        }
    }
}
