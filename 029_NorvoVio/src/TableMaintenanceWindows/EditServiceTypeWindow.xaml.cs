using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Service types table.
    /// </summary>
    public partial class EditServiceTypeWindow : CysavelWindow
    {
        private ServiceTypeViewModel vm;

        public EditServiceTypeWindow()
        {
            InitializeComponent();

            vm = new ServiceTypeViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += EditServiceTypeWindow_Closing;
            Closed += EditServiceTypeWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditServiceTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditServiceTypeWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditServiceTypeWindow_Closing;
            Closed -= EditServiceTypeWindow_Closed;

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
            Closing -= EditServiceTypeWindow_Closing;
            Close();
        }
    }
}
