/*
 * Ties an AgentSampleAuditViewModel to this window. Loaded creates and binds the view model and
 * subscribes to its Close event, which shuts the window. Closed reverses those steps and disposes
 * the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.Audit
{
    /// <summary>
    /// Interaction logic for AgentSampleAuditWindow.xaml
    /// </summary>
    public partial class AgentSampleAuditWindow : CysavelWindow
    {
        private AgentSampleAuditViewModel vm;
        /// <summary>
        /// The constructor only hooks Loaded and Closed. If the window closes before Loaded fires,
        /// vm is null and the cleanup block is skipped.
        /// </summary>
        public AgentSampleAuditWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AgentSampleAuditWindow_Loaded);
            this.Closed += new EventHandler(AgentSampleAuditWindow_Closed);
        }

        private void AgentSampleAuditWindow_Closed(object sender, EventArgs e)
        {
            if (vm != null)
            {
                vm.Close -= Vm_Close;
                // Unbinding comes before Dispose, so the view model is no longer bound while it is
                // disposed.
                this.DataContext = null;
                vm.Dispose();
                vm = null;
            }
            this.Loaded -= AgentSampleAuditWindow_Loaded;
            this.Closed -= AgentSampleAuditWindow_Closed;
        }

        private void AgentSampleAuditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AgentSampleAuditViewModel();
            vm.Close += Vm_Close;
            this.DataContext = vm;
        }

        private void Vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
