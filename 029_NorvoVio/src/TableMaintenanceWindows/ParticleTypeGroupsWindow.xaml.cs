/*
 * Hosts the particle type groups list. Construction binds a new view model, its CloseView request
 * calls Close, and the Closed handler undoes each hookup.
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
    /// Particle type groups.
    /// </summary>
    public partial class ParticleTypeGroupsWindow : CysavelWindow
    {
        /// <summary>
        /// Owned by this window alone, and null after Closed.
        /// </summary>
        private ParticleTypeGroupsViewModel vm;

        public ParticleTypeGroupsWindow()
        {
            InitializeComponent();

            vm = new ParticleTypeGroupsViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += ParticleTypeGroupsWindow_Closed;
        }

        private void ParticleTypeGroupsWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ParticleTypeGroupsWindow_Closed;

            if (vm != null)
            {
                // Removed before Dispose so that the disposed view model keeps no delegate back to
                // this window.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            Close();
        }
    }
}
