/*
 * Edits disclaimer data through a DisclaimerViewModel that is built when the window loads and
 * bound as DataContext. Closing is gated by CloseSave after the focused edit is committed. The
 * view model can also end the window through its CloseView event, which skips the gate. On Closed,
 * the handlers are unhooked and the view model is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditDisclaimerWindow.xaml
    /// </summary>
    public partial class EditDisclaimerWindow : RalreTra.Controls.CysavelWindow
    {
        private DisclaimerViewModel vm;

        public EditDisclaimerWindow()
        {
            InitializeComponent();
            Loaded += EditDisclaimerWindow_Loaded;
            Closed += EditDisclaimerWindow_Closed;
            Closing += EditDisclaimerWindow_Closing;
        }

        private void EditDisclaimerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This call runs before CloseSave so that a value typed but not yet pushed from the
            // focused control is part of what gets checked.
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditDisclaimerWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditDisclaimerWindow_Loaded;
            Closed -= EditDisclaimerWindow_Closed;
            Closing -= EditDisclaimerWindow_Closing;

            if (vm != null)
            {
                // Detaching CloseView removes this window's handler from the view model's event
                // list before the view model is disposed.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditDisclaimerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new DisclaimerViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Unhooking Closing here makes the following Close() end the window without asking
            // CloseSave again.
            Closing -= EditDisclaimerWindow_Closing;
            this.Close();
        }
    }
}
