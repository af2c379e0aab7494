/*
 * Edits the chemical data of one Drench record. The constructor builds the view model, binds it as
 * the DataContext and hooks the window's events. A user close commits the focused field and then
 * lets the view model's CloseSave decide whether the window may close. A close requested by the
 * view model skips that check. On Closed the view model is detached, disposed and unbound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.SharedClasses;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for DrenchChemicalMaintenanceWindow.xaml
    /// </summary>
    public partial class DrenchChemicalMaintenanceWindow : RalreTra.Controls.CysavelWindow
    {
        private DrenchChemicalMaintenanceViewModel vm;
        public DrenchChemicalMaintenanceWindow(Models.Drench drench)
        {
            InitializeComponent();

            // The view model is created here rather than on Loaded, so it already exists if
            // Closing runs early, and Window_Loaded is left empty.
            vm = new DrenchChemicalMaintenanceViewModel(drench);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Loaded += Window_Loaded;
            Closed += Window_Closed;
            Closing += Window_Closing;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // CloseSave returning false cancels the close and keeps the window open.
            e.Cancel = !vm.CloseSave();
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            Loaded -= Window_Loaded;
            Closed -= Window_Closed;
            Closing -= Window_Closing;

            if (vm != null) {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }




        void vm_CloseView(object sender, EventArgs e)
        {
            // Removing the Closing handler first means the Close below does not run CloseSave a
            // second time.
            Closing -= Window_Closing;
            Close();
        }
    }
}
