/*
 * Edits label data through a LabelViewModel that is created on Loaded and bound as DataContext.
 * Closing commits the focused field, then keeps the window open if CloseSave returns false. A
 * CloseView request from the view model closes the window without that check. Closed unhooks the
 * handlers and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditLabelWindow.xaml
    /// </summary>
    public partial class EditLabelWindow : RalreTra.Controls.CysavelWindow
    {
        private LabelViewModel vm;

        public EditLabelWindow()
        {
            InitializeComponent();
            Loaded += EditLabelWindow_Loaded;
            Closed += EditLabelWindow_Closed;
            Closing += EditLabelWindow_Closing;
        }

        private void EditLabelWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The field is committed first so that the latest edit in the focused control is in
            // the view model when CloseSave is evaluated.
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditLabelWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditLabelWindow_Loaded;
            Closed -= EditLabelWindow_Closed;
            Closing -= EditLabelWindow_Closing;

            // vm is null until Loaded has run, so cleanup happens only when a view model exists.
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditLabelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new LabelViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // With Closing unhooked, Close() ends the window without a second call to CloseSave.
            Closing -= EditLabelWindow_Closing;
            this.Close();
        }
    }
}
