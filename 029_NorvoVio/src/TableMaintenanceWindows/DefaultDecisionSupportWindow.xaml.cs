/*
 * Maintains the default decision support table. A DefaultDecisionSupportViewModel created here is
 * bound as DataContext, may close the window through CloseView, and is detached and disposed once
 * the window has closed.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Default decision support table.
    /// </summary>
    public partial class DefaultDecisionSupportWindow : CysavelWindow
    {
        private DefaultDecisionSupportViewModel vm;

        public DefaultDecisionSupportWindow()
        {
            InitializeComponent();

            vm = new DefaultDecisionSupportViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += DefaultDecisionSupportWindow_Closed;
        }

        private void DefaultDecisionSupportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= DefaultDecisionSupportWindow_Closed;

            // vm is nulled at the end, so the cleanup runs at most once.
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // No Closing handler is attached, so nothing here can cancel the close.
            Close();
        }
    }
}
