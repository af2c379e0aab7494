/*
 * Wraps a RejectSampleViewModel in a window whose work is done by the view model. Both
 * constructors create the view model and subscribe to its Close event, so the view model can shut
 * the window. The view model becomes the DataContext only once the window has loaded. RejectAll,
 * RejectSingle and RejectedSample pass straight through to the view model. On close the window
 * unhooks its own handlers and clears the DataContext.
 */
using System;
using RalreTra.Controls;
using System.Windows;
using CyneRex.Models;

namespace MarkupWindowLibrary
{
    /// <summary>
    /// Interaction logic for AddRejectedReasonWindow.xaml
    /// </summary>
    public partial class AddRejectedReasonWindow : CysavelWindow
    {
        private RejectSampleViewModel vm;

        public AddRejectedReasonWindow()
        {
            InitializeComponent();
            vm = new MarkupWindowLibrary.RejectSampleViewModel();
            this.Closed += new EventHandler(AddRejectedReasonWindow_Closed);
            this.Loaded += new RoutedEventHandler(AddRejectedReasonWindow_Loaded);
            if (vm != null)
            {
                vm.Close += new EventHandler(vm_Close);
            }
        }

        public AddRejectedReasonWindow(TrainingSample ts)
        {
            InitializeComponent();
            vm = new MarkupWindowLibrary.RejectSampleViewModel();
            // This constructor differs from the other only in handing the training sample to the
            // view model before anything is bound.
            vm.trainingSample = ts;
            this.Closed += new EventHandler(AddRejectedReasonWindow_Closed);
            this.Loaded += new RoutedEventHandler(AddRejectedReasonWindow_Loaded);
            if (vm != null)
            {
                vm.Close += new EventHandler(vm_Close);
            }
        }

        public void RejectAll(int labId)
        {
            vm.RejectAll(labId);
        }

        public void RejectSingle(int sampleId)
        {
            vm.RejectSingle(sampleId);
        }

        /// <summary>
        /// The sample the issue was recorded on; null when none was.
        /// </summary>
        public NorvoVio.Models.Sample RejectedSample
        {
            get { return vm.RejectedSample; }
        }

        void AddRejectedReasonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding waits for Loaded, so RejectAll or RejectSingle called before the window is
            // shown act on the view model before the XAML sees it.
            this.DataContext = vm;
        }

        void vm_Close(object sender, EventArgs e)
        {
            this.Close();

        }

        void AddRejectedReasonWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= new EventHandler(AddRejectedReasonWindow_Closed);
            this.Loaded -= new RoutedEventHandler(AddRejectedReasonWindow_Loaded);
            // The view model's Close subscription is removed only when Loaded had set the
            // DataContext. It is reached through DataContext, which holds the same instance as vm.
            if (this.DataContext != null)
            {
                ((MarkupWindowLibrary.RejectSampleViewModel)this.DataContext).Close -= new EventHandler(vm_Close);
                this.DataContext = null;
            }
        }
    }
}
