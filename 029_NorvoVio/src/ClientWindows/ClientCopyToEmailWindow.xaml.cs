/*
 * Shows the copy-to addresses of one client through a view model built for that client id. The
 * view model's Close event closes the window. Closed then undoes the wiring and disposes the view
 * model.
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
    /// Addresses that get a copy of a client's results.
    /// </summary>
    public partial class ClientCopyToEmailWindow : CysavelWindow
    {
        private ClientCopyToEmailViewModel vm;

        public ClientCopyToEmailWindow(int clientId)
        {
            InitializeComponent();

            vm = new ClientCopyToEmailViewModel(clientId);
            // This Close is the view model's event, not Window.Close; the handler below calls the
            // window's own Close.
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += ClientCopyToEmailWindow_Closed;
        }

        private void ClientCopyToEmailWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ClientCopyToEmailWindow_Closed;

            if (vm != null)
            {
                vm.Close -= vm_Close;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
