/*
 * Registers a staff member under an agent. A new StaffViewModel is prepared for a new entry with
 * the agent ID and bound; its StaffAdded event ends the dialog with a true result, and closing
 * detaches and disposes the view model.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.StaffWindows
{
    /// <summary>
    /// Registers a staff member for the chosen agent.
    /// </summary>
    public partial class RegisterStaffWindow : CysavelWindow
    {
        private StaffViewModel vm;

        public RegisterStaffWindow(int agentId)
        {
            InitializeComponent();

            vm = new StaffViewModel();
            vm.LoadNewStaff(agentId);
            vm.StaffAdded += vm_StaffAdded;
            DataContext = vm;

            Closed += RegisterStaffWindow_Closed;
        }

        private void RegisterStaffWindow_Closed(object sender, EventArgs e)
        {
            Closed -= RegisterStaffWindow_Closed;

            if (vm != null)
            {
                vm.StaffAdded -= vm_StaffAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_StaffAdded(object sender, EventArgs e)
        {
            // Setting DialogResult closes the window, and it needs the window to have been shown
            // with ShowDialog.
            DialogResult = true;
        }
    }
}
