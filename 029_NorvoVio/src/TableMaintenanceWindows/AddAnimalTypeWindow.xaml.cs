/*
 * Hosts a view model that adds an animal type. The view model is created, given a new record and
 * bound when the window loads, and the window closes either by the user or when the view model
 * raises AnimalTypeAdded. Any close attempt first commits the focused field, then lets CloseSave
 * decide whether the close may go on. On Closed, the handlers are removed, the view model is
 * disposed and the DataContext is cleared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddAnimalTypeWindow.xaml
    /// </summary>
    public partial class AddAnimalTypeWindow
    {
        private AddAnimalTypeViewModel vm;

        public AddAnimalTypeWindow()
        {
            InitializeComponent();
            Loaded += AddAnimalTypeWindow_Loaded;

            Closed += AddAnimalTypeWindow_Closed;

            Closing += AddAnimalTypeWindow_Closing;
        }

        private void AddAnimalTypeWindow_Closing(object sender, CancelEventArgs e)
        {
            // Runs before CloseSave, so the focused field's edit is committed before the view
            // model is asked about saving.
            ChangeTrackingHelper.CommitFocusedField(this);

            // When CloseSave returns false, the close is cancelled and the window stays open.
            e.Cancel = !vm.CloseSave();
        }

        private void AddAnimalTypeWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= AddAnimalTypeWindow_Loaded;

            Closed -= AddAnimalTypeWindow_Closed;

            if (vm != null)
            {
                vm.AnimalTypeAdded -= vm_AnimalTypeAdded;
                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void AddAnimalTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddAnimalTypeViewModel();

            vm.LoadNewAnimalType();

            vm.AnimalTypeAdded += vm_AnimalTypeAdded;

            DataContext = vm;
        }

        private void vm_AnimalTypeAdded(object sender, EventArgs e)
        {
            // Unhooking Closing here keeps CloseSave from running again for the Close call below
            // after a successful add.
            Closing -= AddAnimalTypeWindow_Closing;

            Close();
        }
    }
}
