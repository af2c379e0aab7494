/*
 * Hosts the groups of particle type groups, with the same lifetime as the other list windows: the
 * constructor creates and binds the view model, and CloseView from it closes the window.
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
    /// Groups of particle type groups.
    /// </summary>
    public partial class ParticleTypeGroupGroupsWindow : CysavelWindow
    {
        private ParticleTypeGroupGroupsViewModel vm;

        public ParticleTypeGroupGroupsWindow()
        {
            InitializeComponent();

            vm = new ParticleTypeGroupGroupsViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += ParticleTypeGroupGroupsWindow_Closed;
        }

        /// <summary>
        /// Detaches itself, then drops the view model's event link, disposes the view model and
        /// clears DataContext so that bindings stop reading it.
        /// </summary>
        private void ParticleTypeGroupGroupsWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ParticleTypeGroupGroupsWindow_Closed;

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
            Close();
        }
    }
}
