/*
 * Hosts markup delegation between staff. The constructor creates and binds the view model, and
 * when it raises CloseView the window closes. Closed then detaches the handlers, disposes the view
 * model and clears DataContext. No Closing handler is attached, so the focused-field commit and
 * CloseSave are not run here.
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
    /// Markup delegation between staff.
    /// </summary>
    public partial class StaffMarkupDelegationWindow : CysavelWindow
    {
        private StaffMarkupDelegationViewModel vm;

        public StaffMarkupDelegationWindow()
        {
            InitializeComponent();

            vm = new StaffMarkupDelegationViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += StaffMarkupDelegationWindow_Closed;
        }

        private void StaffMarkupDelegationWindow_Closed(object sender, EventArgs e)
        {
            Closed -= StaffMarkupDelegationWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        /// <summary>
        /// Calls Close directly, since there is no Closing handler to detach first.
        /// </summary>
        private void vm_CloseView(object sender, EventArgs e)
        {
            Close();
        }
    }
}
