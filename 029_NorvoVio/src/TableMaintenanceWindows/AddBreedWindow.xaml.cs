/*
 * Shows a breed-adding view model built from the animal type and AgentID passed to the
 * constructor. The view model is created only once the window has loaded. When it raises
 * BreedAdded the window closes. On Closed, the handlers are removed, the view model is disposed
 * and the DataContext is cleared.
 */
using System;
using System.Windows;
using NorvoVio.Models;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddBreedWindow.xaml
    /// </summary>
    public partial class AddBreedWindow
    {
        /// <summary>
        /// Held from construction until Loaded, where both values are handed to the BreedViewModel
        /// constructor.
        /// </summary>
        private AnimalType animalType;
        private int AgentID;
        private BreedViewModel vm;

        public AddBreedWindow(AnimalType animalType, int AgentID)
        {
            InitializeComponent();

            this.animalType = animalType;

            this.AgentID = AgentID;

            Loaded += AddBreedWindow_Loaded;

            Closed += AddBreedWindow_Closed;
        }

        private void AddBreedWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= AddBreedWindow_Loaded;

            Closed -= AddBreedWindow_Closed;

            // vm stays null if the window closed before Loaded ran, so there is nothing to release
            // then.
            if (vm != null)
            {
                vm.BreedAdded -= vm_BreedAdded;
                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void AddBreedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new BreedViewModel(animalType, AgentID);

            vm.BreedAdded += vm_BreedAdded;

            DataContext = vm;
        }
        
        private void vm_BreedAdded(object sender, EventArgs e)
        {
            Close();
        }
    }
}
