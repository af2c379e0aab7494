/*
 * Shows the ICD records of one client through a view model built for that client id. The view
 * model's Close event closes the window. Closed then detaches the handlers and disposes the view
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
    /// ICD records of one client.
    /// </summary>
    public partial class EditClientICDRecordWindow : CysavelWindow
    {
        private ClientICDRecordViewModel vm;

        public EditClientICDRecordWindow(int clientId)
        {
            InitializeComponent();

            vm = new ClientICDRecordViewModel(clientId);
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += EditClientICDRecordWindow_Closed;
        }

        private void EditClientICDRecordWindow_Closed(object sender, EventArgs e)
        {
            Closed -= EditClientICDRecordWindow_Closed;

            if (vm != null)
            {
                // Unhooked before Dispose, so the disposed view model holds no handler that points
                // back to this window.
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
