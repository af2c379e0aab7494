/*
 * Adds a property to one client through a view model built for that client id. When the view model
 * raises PropertyAdded, the window closes. Closed detaches the handlers, disposes the view model
 * and clears DataContext.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Adds a property to a client.
    /// </summary>
    public partial class AddPropertyWindow : CysavelWindow
    {
        private AddPropertyViewModel vm;

        public AddPropertyWindow(int clientId)
        {
            InitializeComponent();

            vm = new AddPropertyViewModel(clientId);
            vm.PropertyAdded += vm_PropertyAdded;
            DataContext = vm;

            Closed += AddPropertyWindow_Closed;
        }

        private void AddPropertyWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddPropertyWindow_Closed;

            if (vm != null)
            {
                vm.PropertyAdded -= vm_PropertyAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_PropertyAdded(object sender, EventArgs e)
        {
            // There is no Closing handler, so closing the window by any other means asks nothing
            // and adds nothing.
            Close();
        }
    }
}
