/*
 * Hosts the stock conditions table. The constructor creates and binds the view model, its
 * CloseView request closes the window, and the Closed handler releases it. This class attaches no
 * Closing handler, so closing runs no focused-field commit or CloseSave check here.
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
    /// Stock conditions table.
    /// </summary>
    public partial class EditStockConditionsWindow : CysavelWindow
    {
        private EditStockConditionsViewModel vm;

        public EditStockConditionsWindow()
        {
            InitializeComponent();

            vm = new EditStockConditionsViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += EditStockConditionsWindow_Closed;
        }

        private void EditStockConditionsWindow_Closed(object sender, EventArgs e)
        {
            Closed -= EditStockConditionsWindow_Closed;

            if (vm != null)
            {
                // Unhooked before disposal so that the view model holds no delegate back to this
                // window.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            Close();
        }
    }
}
