/*
 * Edits animal types through an AnimalTypeViewModel created and bound on Loaded. A user close
 * commits the focused field and asks CloseSave, and a false result cancels the close. The view
 * model can end the window itself through CloseView, which bypasses that check. On Closed the
 * handlers come off and the view model is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.SharedClasses;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditAnimalTypeWindow.xaml
    /// </summary>
    public partial class EditAnimalTypeWindow : RalreTra.Controls.CysavelWindow
    {
        private AnimalTypeViewModel vm;
        public EditAnimalTypeWindow()
        {
            InitializeComponent();

            Loaded += EditAnimalTypeWindow_Loaded;
            Closed += EditAnimalTypeWindow_Closed;
            Closing += EditAnimalTypeWindow_Closing;
        }

        void EditAnimalTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // If vm is still unset, this call has nothing to save through; CloseSave's result
            // alone decides whether the window closes.
            e.Cancel = !vm.CloseSave();
        }

        void EditAnimalTypeWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditAnimalTypeWindow_Loaded;
            Closed -= EditAnimalTypeWindow_Closed;
            Closing -= EditAnimalTypeWindow_Closing;

            if (vm != null) {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditAnimalTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AnimalTypeViewModel();
            // The window subscribes to CloseView before binding, so the view model can close the
            // window from the moment it is in use.
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }




        void vm_CloseView(object sender, EventArgs e)
        {
            // Removing Closing first means the Close below skips CommitFocusedField and CloseSave.
            Closing -= EditAnimalTypeWindow_Closing;
            Close();
        }
    }
}
