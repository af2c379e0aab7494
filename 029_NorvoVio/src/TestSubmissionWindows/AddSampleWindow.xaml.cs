/*
 * Backs a window for adding a new sample to a lab. At Loaded it builds a writable SampleViewModel,
 * calls NewSample(labId) and binds it, and it closes when SampleAdded fires. Every close passes
 * through Closing. There the helper runs first, then vm.CloseSave decides whether the close goes
 * ahead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class AddSampleWindow : CysavelWindow
    {
        private int labId;
        private SampleViewModel vm;

        public AddSampleWindow(int labId)
        {
            InitializeComponent();
            this.labId = labId;

            this.Loaded += AddSampleWindow_Loaded;
            this.Closed += AddSampleWindow_Closed;
            this.Closing += AddSampleWindow_Closing;
        }

        private void AddSampleWindow_Closing(object sender, CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // Assumes Loaded has already created vm. A false result from CloseSave cancels the
            // close and keeps the window open.
            e.Cancel = !vm.CloseSave();
        }

        private void AddSampleWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= AddSampleWindow_Loaded;
            this.Closed -= AddSampleWindow_Closed;
            this.Closing -= AddSampleWindow_Closing;

            if (vm != null)
            {
                vm.SampleAdded -= vm_SampleAdded;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void AddSampleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // true is the same flag that EditSampleWindow passes to this constructor as
            // isWritable.
            vm = new SampleViewModel(true);
            vm.NewSample(labId);
            vm.SampleAdded += vm_SampleAdded;
            this.DataContext = vm;
        }

        private void vm_SampleAdded(object sender, EventArgs e)
        {
            // This close still goes through Closing, so CloseSave runs here too.
            this.Close();
        }
    }
}
