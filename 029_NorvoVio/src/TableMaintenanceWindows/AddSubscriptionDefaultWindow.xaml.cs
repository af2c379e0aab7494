/*
 * Adds a default to a subscription type. The subscription type ID goes to a new
 * AddSubscriptionDefaultViewModel, which is bound as DataContext, and the window closes when that
 * view model raises SubscriptionDefaultAdded.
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
    /// Adds a default to a subscription type.
    /// </summary>
    public partial class AddSubscriptionDefaultWindow : CysavelWindow
    {
        private AddSubscriptionDefaultViewModel vm;

        public AddSubscriptionDefaultWindow(int subTypeId)
        {
            InitializeComponent();

            // subTypeId is passed on unchecked.
            vm = new AddSubscriptionDefaultViewModel(subTypeId);
            vm.SubscriptionDefaultAdded += vm_SubscriptionDefaultAdded;
            DataContext = vm;

            Closed += AddSubscriptionDefaultWindow_Closed;
        }

        private void AddSubscriptionDefaultWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddSubscriptionDefaultWindow_Closed;

            if (vm != null)
            {
                // Removing the handler before Dispose keeps the view model from holding a
                // reference to this closed window.
                vm.SubscriptionDefaultAdded -= vm_SubscriptionDefaultAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_SubscriptionDefaultAdded(object sender, EventArgs e)
        {
            // Closing here runs the cleanup above.
            Close();
        }
    }
}
