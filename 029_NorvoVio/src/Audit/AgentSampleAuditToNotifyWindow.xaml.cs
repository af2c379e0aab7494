/*
 * Hosts an AgentSampleAuditToNotifyViewModel for the window's lifetime. Loaded creates the view
 * model, binds it and listens for its Close event, which closes the window. Closed detaches that
 * handler, unbinds the view model and disposes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.Audit
{
    /// <summary>
    /// Interaction logic for AgentSampleAuditToNotifyWindow.xaml
    /// </summary>
    public partial class AgentSampleAuditToNotifyWindow : CysavelWindow
    {
        private AgentSampleAuditToNotifyViewModel vm;
        /// <summary>
        /// Only wires the lifetime handlers. The view model is not built until Loaded, so vm is
        /// still null if the window closes before it loads.
        /// </summary>
        public AgentSampleAuditToNotifyWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AgentSampleAuditToNotifyWindow_Loaded);
            this.Closed += new EventHandler(AgentSampleAuditToNotifyWindow_Closed);
        }

        private void AgentSampleAuditToNotifyWindow_Closed(object sender, EventArgs e)
        {
            if (vm != null)
            {
                vm.Close -= Vm_Close;
                // The DataContext is cleared before Dispose, so bindings no longer point at the
                // view model while it is being disposed.
                this.DataContext = null;
                vm.Dispose();
                vm = null;
            }
            // Removes the window's own handlers last, so no further Loaded or Closed calls reach
            // this instance.
            this.Loaded -= AgentSampleAuditToNotifyWindow_Loaded;
            this.Closed -= AgentSampleAuditToNotifyWindow_Closed;
        }

        private void AgentSampleAuditToNotifyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AgentSampleAuditToNotifyViewModel();
            vm.Close += Vm_Close;
            this.DataContext = vm;
        }

        private void Vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
