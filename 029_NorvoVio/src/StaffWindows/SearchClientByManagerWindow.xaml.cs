using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;
using RalreTra.Helpers;

namespace NorvoVio.StaffWindows
{
    /// <summary>
    /// Client search limited to the clients of one manager. A pick sets ClientId and returns true.
    /// </summary>
    public partial class SearchClientByManagerWindow : CysavelWindow
    {
        private SearchClientViewModel vm;

        /// <summary>
        /// The picked client; set only when a client is selected, before the dialog returns true.
        /// </summary>
        public int ClientId { get; private set; }

        public bool ClientActive { get; private set; }

        public string ClientEmail { get; private set; }

        public SearchClientByManagerWindow(bool active, Staff staff)
        {
            InitializeComponent();

            vm = new SearchClientViewModel(active, staff);
            vm.ClientSelected += vm_ClientSelected;
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += SearchClientByManagerWindow_Closed;
        }

        private void SearchClientByManagerWindow_Closed(object sender, EventArgs e)
        {
            Closed -= SearchClientByManagerWindow_Closed;

            if (vm != null)
            {
                vm.ClientSelected -= vm_ClientSelected;
                vm.Close -= vm_Close;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_ClientSelected(object sender, ClientSelectedEventArgs e)
        {
            ClientId = e.ClientId;
            ClientActive = e.IsActive;
            ClientEmail = e.ClientEmail;
            DialogResult = true;
        }

        private void vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
