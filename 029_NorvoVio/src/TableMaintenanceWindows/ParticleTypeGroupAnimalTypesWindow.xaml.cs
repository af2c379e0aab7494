/*
 * Hosts the list of animal types linked to particle type groups. The constructor creates and binds
 * the view model, and its CloseView event closes the window. The Closed handler then unhooks,
 * disposes and unbinds the view model. This class adds no Closing handler, so no save prompt runs
 * from here.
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
    /// Animal types of the particle type groups.
    /// </summary>
    public partial class ParticleTypeGroupAnimalTypesWindow : CysavelWindow
    {
        private ParticleTypeGroupAnimalTypesViewModel vm;

        public ParticleTypeGroupAnimalTypesWindow()
        {
            InitializeComponent();

            vm = new ParticleTypeGroupAnimalTypesViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += ParticleTypeGroupAnimalTypesWindow_Closed;
        }

        private void ParticleTypeGroupAnimalTypesWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ParticleTypeGroupAnimalTypesWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        /// <summary>
        /// Close raises Closed, which disposes the view model.
        /// </summary>
        private void vm_CloseView(object sender, EventArgs e)
        {
            Close();
        }
    }
}
