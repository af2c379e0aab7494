using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Stock classes table.
    /// </summary>
    public partial class EditStockClassWindow : CysavelWindow
    {
        private StockClassViewModel vm;

        public EditStockClassWindow()
        {
            InitializeComponent();

            vm = new StockClassViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += EditStockClassWindow_Closing;
            Closed += EditStockClassWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditStockClassWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditStockClassWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditStockClassWindow_Closing;
            Closed -= EditStockClassWindow_Closed;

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
            // Closing is detached first: the view model asked to close, so no save prompt.
            Closing -= EditStockClassWindow_Closing;
            Close();
        }
    }
}
