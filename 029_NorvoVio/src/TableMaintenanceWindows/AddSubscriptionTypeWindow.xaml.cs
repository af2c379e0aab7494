/*
 * Adds a subscription type to a country. The country ID is handed to a new
 * AddSubscriptionTypeViewModel, and its SubscriptionTypeAdded event closes the window, after which
 * the view model is detached and disposed.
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
    /// Adds a subscription type to a country.
    /// </summary>
    public partial class AddSubscriptionTypeWindow : CysavelWindow
    {
        private AddSubscriptionTypeViewModel vm;

        public AddSubscriptionTypeWindow(int countryId)
        {
            InitializeComponent();

            vm = new AddSubscriptionTypeViewModel(countryId);
            vm.SubscriptionTypeAdded += vm_SubscriptionTypeAdded;
            DataContext = vm;

            Closed += AddSubscriptionTypeWindow_Closed;
        }

        private void AddSubscriptionTypeWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddSubscriptionTypeWindow_Closed;

            // Skipped when vm is already null, so a repeated Closed does no double disposal.
            if (vm != null)
            {
                vm.SubscriptionTypeAdded -= vm_SubscriptionTypeAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_SubscriptionTypeAdded(object sender, EventArgs e)
        {
            // Close triggers the Closed handler, which releases the view model.
            Close();
        }
    }
}
