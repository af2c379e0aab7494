/*
 * Maintains the chemicals table through a ChemicalViewModel that the window creates with no
 * arguments. The view model's CloseView event closes the window, and closing detaches and disposes
 * the view model.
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
    /// Chemicals table.
    /// </summary>
    public partial class ChemicalMaintenanceWindow : CysavelWindow
    {
        private ChemicalViewModel vm;

        public ChemicalMaintenanceWindow()
        {
            InitializeComponent();

            vm = new ChemicalViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += ChemicalMaintenanceWindow_Closed;
        }

        private void ChemicalMaintenanceWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ChemicalMaintenanceWindow_Closed;

            if (vm != null)
            {
                // The handler goes first, so the view model is disposed with no link back to the
                // window.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // Runs the Closed cleanup.
            Close();
        }
    }
}
