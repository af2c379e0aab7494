using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Subscription types of one country.
    /// </summary>
    public partial class EditSubscriptionTypeWindow : CysavelWindow
    {
        private SubscriptionTypeViewModel vm;

        public EditSubscriptionTypeWindow(int countryId)
        {
            InitializeComponent();

            vm = new SubscriptionTypeViewModel(countryId);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += EditSubscriptionTypeWindow_Closing;
            Closed += EditSubscriptionTypeWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditSubscriptionTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditSubscriptionTypeWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditSubscriptionTypeWindow_Closing;
            Closed -= EditSubscriptionTypeWindow_Closed;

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
            Closing -= EditSubscriptionTypeWindow_Closing;
            Close();
        }
    }
}
