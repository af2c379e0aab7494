using System;
using System.Windows;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Adds a stock class to an animal type. The caller hands in its own StockClassViewModel as
    /// DataContext; the window closes once that view model reports the class added.
    /// </summary>
    public partial class AddStockClassWindow : CysavelWindow
    {
        private StockClassViewModel vm;

        public AddStockClassWindow(AnimalType animalType)
        {
            InitializeComponent();

            AnimalTypeText.Text = animalType.AnimalName;

            DataContextChanged += AddStockClassWindow_DataContextChanged;
            Closed += AddStockClassWindow_Closed;
        }

        private void AddStockClassWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (vm != null)
            {
                vm.StockClassAdded -= vm_StockClassAdded;
            }

            vm = DataContext as StockClassViewModel;

            if (vm != null)
            {
                vm.StockClassAdded += vm_StockClassAdded;
            }
        }

        /// <summary>
        /// The view model belongs to the caller, so it is only detached here, not disposed.
        /// </summary>
        private void AddStockClassWindow_Closed(object sender, EventArgs e)
        {
            DataContextChanged -= AddStockClassWindow_DataContextChanged;
            Closed -= AddStockClassWindow_Closed;

            if (vm != null)
            {
                vm.StockClassAdded -= vm_StockClassAdded;
                vm = null;
            }
        }

        private void vm_StockClassAdded(object sender, EventArgs e)
        {
            Close();
        }
    }
}
