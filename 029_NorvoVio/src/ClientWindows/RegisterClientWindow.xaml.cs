using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Registers a new client for the chosen agent (and manager, when given). Returns true with ClientId once registered.
    /// </summary>
    public partial class RegisterClientWindow : CysavelWindow
    {
        private ClientViewModel vm;

        /// <summary>
        /// The new client's ID, set once the server has registered it.
        /// </summary>
        public int? ClientId { get; private set; }

        public RegisterClientWindow(int agentId, Staff staff)
        {
            InitializeComponent();

            vm = new ClientViewModel();
            vm.LoadNewClient(agentId, staff);
            vm.ClientRegistered += vm_ClientRegistered;
            DataContext = vm;

            Closed += RegisterClientWindow_Closed;
        }

        private void RegisterClientWindow_Closed(object sender, EventArgs e)
        {
            Closed -= RegisterClientWindow_Closed;

            if (vm != null)
            {
                vm.ClientRegistered -= vm_ClientRegistered;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_ClientRegistered(object sender, EventArgs e)
        {
            ClientId = vm.Client.ClientID;
            DialogResult = true;
        }
    }
}
