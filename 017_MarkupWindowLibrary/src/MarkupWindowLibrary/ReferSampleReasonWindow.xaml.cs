/*
 * Wraps a RejectSampleViewModel in a window that ends by reporting a referral reason. The view
 * model is created in the constructor, where its Close event is also subscribed. On Loaded it is
 * bound and subscribed for SampleReferred. When SampleReferred fires, the reason is kept in
 * ReferredReason and the window closes with DialogResult true. A close through the view model's
 * Close event leaves DialogResult unset.
 */
using System;
using RalreTra.Controls;
using System.Windows;
using MarkupWindowLibrary;
using MarkupWindowLibrary.Helpers;

namespace MarkupWindowLibrary
{
    /// <summary>
    /// Interaction logic for ReferSampleReasonWindow.xaml
    /// </summary>
    public partial class ReferSampleReasonWindow : CysavelWindow
    {
        private RejectSampleViewModel vm;

        public ReferSampleReasonWindow()
        {
            InitializeComponent();
            vm = new RejectSampleViewModel();
            this.Closed += new EventHandler(ReferSampleReasonWindow_Closed);
            this.Loaded += new RoutedEventHandler(ReferSampleReasonWindow_Loaded);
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

        void ReferSampleReasonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm.SampleReferred += new EventHandler<SampleReferredEventArgs>(vm_Referred);
            this.DataContext = vm;
        }

        void vm_Close(object sender, EventArgs e)
        {
            this.Close();

        }

        void ReferSampleReasonWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= new EventHandler(ReferSampleReasonWindow_Closed);
            this.Loaded -= new RoutedEventHandler(ReferSampleReasonWindow_Loaded);
            // vm is disposed and set to null here, so RejectAll and RejectSingle must be called
            // before the window closes.
            if (this.DataContext != null)
            {
                vm.SampleReferred -= new EventHandler<SampleReferredEventArgs>(vm_Referred);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private string _ReferredReason;
        public string ReferredReason
        {
            get
            {
                return _ReferredReason;
            }
        }

        void vm_Referred(object sender, SampleReferredEventArgs e)
        {
            // Unsubscribes first so that another SampleReferred raised while the window is closing
            // does not run this handler again.
            vm.SampleReferred -= new EventHandler<SampleReferredEventArgs>(vm_Referred);
            _ReferredReason = e.Reason;
            // Setting DialogResult needs a window opened with ShowDialog; otherwise WPF throws
            // InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }
    }
}
