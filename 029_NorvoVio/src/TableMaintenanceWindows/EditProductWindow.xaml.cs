/*
 * Runs a product editing screen backed by a ProductViewModel that is created on Loaded and
 * disposed after Closed. A close by the user goes through CommitFocusedField and then CloseSave,
 * and the window stays open when CloseSave returns false. The view model's CloseView event closes
 * the window without that second check. A preview text-input handler also limits the priority box
 * to digit characters.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalreTra.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Helpers;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditProductWindow.xaml
    /// </summary>
    public partial class EditProductWindow : CysavelWindow
    {
        private ProductViewModel vm = null;

        public EditProductWindow()
        {
            this.InitializeComponent();
            this.Loaded += EditProductWindow_Loaded;
            this.Closed += EditProductWindow_Closed;
            this.Closing += EditProductWindow_Closing;
        }

        private void EditProductWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditProductWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditProductWindow_Loaded;
            this.Closed -= EditProductWindow_Closed;
            this.Closing -= EditProductWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditProductWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ProductViewModel();
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditProductWindow_Closing;
            this.Close();
        }

        /// <summary>
        /// Setting Handled stops the typed text from reaching the box, so "42" gets through while
        /// "4a" or "-" is dropped.
        /// </summary>
        private void PriorityBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextNumeric(e.Text);
        }

        /// <summary>
        /// Returns true only when every character is a digit. An empty string has no character that
        /// can fail, so it counts as numeric. char.IsDigit accepts any Unicode decimal digit, not
        /// just 0 to 9.
        /// </summary>
        private bool IsTextNumeric(string text)
        {
            foreach (char c in text)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }
    }

}
