using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Defaults of one subscription type.
    /// </summary>
    public partial class EditSubscriptionDefaultWindow : CysavelWindow
    {
        private SubscriptionDefaultViewModel vm;

        public EditSubscriptionDefaultWindow(int subTypeId)
        {
            InitializeComponent();

            vm = new SubscriptionDefaultViewModel(subTypeId);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += EditSubscriptionDefaultWindow_Closing;
            Closed += EditSubscriptionDefaultWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditSubscriptionDefaultWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditSubscriptionDefaultWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditSubscriptionDefaultWindow_Closing;
            Closed -= EditSubscriptionDefaultWindow_Closed;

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
            Closing -= EditSubscriptionDefaultWindow_Closing;
            Close();
        }
    }
}
