using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;
using RalreTra.Helpers;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Search for a client. A pick sets ClientId, ClientActive and ClientEmail and returns true.
    /// </summary>
    public partial class SearchClientWindow : CysavelWindow
    {
        private SearchClientViewModel vm;

        /// <summary>
        /// The picked client; set only when a client is selected, before the dialog returns true.
        /// </summary>
        public int ClientId { get; private set; }

        public bool ClientActive { get; private set; }

        public string ClientEmail { get; private set; }

        public SearchClientWindow(bool active)
            : this(new SearchClientViewModel(active))
        {
        }

        /// <summary>
        /// The window over a search the caller has set up (e.g. one manager's clients).
        /// </summary>
        protected SearchClientWindow(SearchClientViewModel searchVm)
        {
            InitializeComponent();

            vm = searchVm;
            vm.ClientSelected += vm_ClientSelected;
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += SearchClientWindow_Closed;
        }

        private void SearchClientWindow_Closed(object sender, EventArgs e)
        {
            Closed -= SearchClientWindow_Closed;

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
