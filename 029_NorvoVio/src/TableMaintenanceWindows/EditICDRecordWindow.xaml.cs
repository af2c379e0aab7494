/*
 * Edits an ICD record through an ICDRecordViewModel that is made on Loaded and bound as
 * DataContext. The Closing handler commits the focused field and lets CloseSave cancel the close.
 * The view model can close the window itself via CloseView, which skips that handler. Closed
 * unhooks the handlers and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditICDRecordWindow.xaml
    /// </summary>
    public partial class EditICDRecordWindow : RalreTra.Controls.CysavelWindow
    {
        private ICDRecordViewModel vm;

        public EditICDRecordWindow()
        {
            InitializeComponent();
            Loaded += EditICDRecordWindow_Loaded;
            Closed += EditICDRecordWindow_Closed;
            Closing += EditICDRecordWindow_Closing;
        }

        private void EditICDRecordWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This runs before CloseSave so that a value still being typed into the focused
            // control reaches the view model.
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditICDRecordWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditICDRecordWindow_Loaded;
            Closed -= EditICDRecordWindow_Closed;
            Closing -= EditICDRecordWindow_Closing;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                // Dispose runs after CloseView is detached, and DataContext is then cleared so
                // that no binding still refers to the disposed view model.
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditICDRecordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ICDRecordViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Detaching Closing keeps Close() from invoking CloseSave again for a close the view
            // model requested.
            Closing -= EditICDRecordWindow_Closing;
            this.Close();
        }
    }
}
