using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Edits one client; unsaved changes are offered for saving on close.
    /// </summary>
    public partial class EditClientWindow : CysavelWindow
    {
        private ClientViewModel vm;

        public EditClientWindow(int clientId)
        {
            InitializeComponent();

            vm = new ClientViewModel();
            vm.EditClient(clientId);
            DataContext = vm;

            Closing += EditClientWindow_Closing;
            Closed += EditClientWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditClientWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditClientWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditClientWindow_Closing;
            Closed -= EditClientWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
