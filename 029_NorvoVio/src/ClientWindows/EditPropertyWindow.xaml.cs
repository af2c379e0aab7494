using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Edits one property.
    /// </summary>
    public partial class EditPropertyWindow : CysavelWindow
    {
        private PropertyViewModel vm;

        public EditPropertyWindow(int propertyId)
        {
            InitializeComponent();

            vm = new PropertyViewModel(propertyId);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += EditPropertyWindow_Closing;
            Closed += EditPropertyWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditPropertyWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditPropertyWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditPropertyWindow_Closing;
            Closed -= EditPropertyWindow_Closed;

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
            Closing -= EditPropertyWindow_Closing;
            Close();
        }
    }
}
