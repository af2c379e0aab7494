/*
 * Creates an AddChemicalViewModel when the window loads, binds it as the DataContext and closes
 * the window once the view model raises ChemicalAdded. On Closed, the window unhooks its own
 * handlers and the view model's event, then disposes the view model and clears the DataContext.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddChemicalWindow.xaml
    /// </summary>
    public partial class AddChemicalWindow
    {
        private AddChemicalViewModel vm;

        public AddChemicalWindow()
        {
            InitializeComponent();
            Loaded += AddChemicalWindow_Loaded;

            Closed += AddChemicalWindow_Closed;
        }

        private void AddChemicalWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= AddChemicalWindow_Loaded;

            Closed -= AddChemicalWindow_Closed;

            if (vm != null)
            {
                // Unhooked before Dispose, so nothing the view model raises from here on reaches
                // this window.
                vm.ChemicalAdded -= vm_ChemicalAdded;
                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void AddChemicalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddChemicalViewModel();

            vm.ChemicalAdded += vm_ChemicalAdded;

            DataContext = vm;
        }

        private void vm_ChemicalAdded(object sender, EventArgs e)
        {
            Close();
        }
    }
}
