/*
 * Maintains drenches per animal type for one agent. The agent ID goes to a new
 * AnimalTypeDrenchMaintenanceViewModel, which can end the window itself through its CloseView
 * event; on close the window detaches and disposes it.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Drenches per animal type for one agent.
    /// </summary>
    public partial class AnimalTypeDrenchMaintenanceWindow : CysavelWindow
    {
        private AnimalTypeDrenchMaintenanceViewModel vm;

        public AnimalTypeDrenchMaintenanceWindow(int agentId)
        {
            InitializeComponent();

            vm = new AnimalTypeDrenchMaintenanceViewModel(agentId);
            // CloseView is how the view model asks this window to close.
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += AnimalTypeDrenchMaintenanceWindow_Closed;
        }

        private void AnimalTypeDrenchMaintenanceWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AnimalTypeDrenchMaintenanceWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // When the user closes the window directly, the same cleanup runs.
            Close();
        }
    }
}
