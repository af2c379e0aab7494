/*
 * Code-behind for a window that adds a particle type. Loaded creates an AddParticleTypeViewModel,
 * hooks ParticleTypeAdded and binds the view model as the DataContext. That event closes the
 * window, and Closed detaches the handlers, disposes the view model and clears the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddParticleTypeWindow.xaml
    /// </summary>
    public partial class AddParticleTypeWindow : RalreTra.Controls.CysavelWindow
    {
        private AddParticleTypeViewModel vm;

        public AddParticleTypeWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddParticleTypeWindow_Loaded);
            this.Closed += new EventHandler(AddParticleTypeWindow_Closed);
        }

        void AddParticleTypeWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddParticleTypeWindow_Loaded);
            this.Closed -= new EventHandler(AddParticleTypeWindow_Closed);
            // Covers the case where Closed fires without a Loaded before it, which leaves vm
            // unset.
            if (vm != null)
            {
                vm.ParticleTypeAdded -= new EventHandler(vm_ParticleTypeAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }


        void AddParticleTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddParticleTypeViewModel();
            vm.ParticleTypeAdded += new EventHandler(vm_ParticleTypeAdded);
            this.DataContext = vm;
        }

        /// <summary>
        /// The view model decides when the add is done, and the window only reacts by closing.
        /// </summary>
        void vm_ParticleTypeAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
