using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Shown for an inactive client. Returns true when the client has been made active.
    /// </summary>
    public partial class ClientInactiveWindow : CysavelWindow
    {
        private ClientInactiveViewModel vm;

        public ClientInactiveWindow(int clientId)
        {
            InitializeComponent();

            vm = new ClientInactiveViewModel(clientId);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += ClientInactiveWindow_Closed;
        }

        private void ClientInactiveWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ClientInactiveWindow_Closed;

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
            // True only when the client is active again (activated here), so the caller may use it.
            DialogResult = vm.Client != null && vm.Client.Active;
        }
    }
}
