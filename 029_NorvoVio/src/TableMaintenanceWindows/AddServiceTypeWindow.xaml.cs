/*
 * Adds a service type through an AddServiceTypeViewModel that this window creates, binds and
 * disposes; ServiceTypeAdded from the view model closes the window.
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
    /// Adds a service type.
    /// </summary>
    public partial class AddServiceTypeWindow : CysavelWindow
    {
        private AddServiceTypeViewModel vm;

        public AddServiceTypeWindow()
        {
            InitializeComponent();

            vm = new AddServiceTypeViewModel();
            vm.ServiceTypeAdded += vm_ServiceTypeAdded;
            DataContext = vm;

            Closed += AddServiceTypeWindow_Closed;
        }

        private void AddServiceTypeWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddServiceTypeWindow_Closed;

            if (vm != null)
            {
                // Detached before Dispose so that a later ServiceTypeAdded cannot reach the closed
                // window.
                vm.ServiceTypeAdded -= vm_ServiceTypeAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_ServiceTypeAdded(object sender, EventArgs e)
        {
            // Close leads to the Closed handler above, which releases the view model.
            Close();
        }
    }
}
