/*
 * Edits individual records through an IndividualViewModel that is created when the window loads,
 * subscribed for CloseView and bound as DataContext. A close started by the user commits the
 * focused field, and CloseSave can then veto it. A close the view model asks for skips that check.
 * Closed unhooks every handler and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditIndividualWindow.xaml
    /// </summary>
    public partial class EditIndividualWindow : RalreTra.Controls.CysavelWindow
    {
        private IndividualViewModel vm;

        public EditIndividualWindow()
        {
            InitializeComponent();
            Loaded += EditIndividualWindow_Loaded;
            Closed += EditIndividualWindow_Closed;
            Closing += EditIndividualWindow_Closing;
        }

        private void EditIndividualWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            // A false result from CloseSave sets e.Cancel, which leaves the window open.
            e.Cancel = !vm.CloseSave();
        }

        private void EditIndividualWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditIndividualWindow_Loaded;
            Closed -= EditIndividualWindow_Closed;
            Closing -= EditIndividualWindow_Closing;

            if (vm != null)
            {
                // The CloseView handler is removed before the view model is disposed, and vm is
                // nulled so that cleanup is not repeated.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditIndividualWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new IndividualViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Removing Closing first means the close requested by the view model does not go back
            // through CloseSave.
            Closing -= EditIndividualWindow_Closing;
            this.Close();
        }
    }
}
