/*
 * Code-behind for a window bound to an AddParticleTypePhotoViewModel for one particle type ID. The
 * view model is created and its Close event is hooked in the constructor, so it exists before the
 * window is shown. Loaded only assigns it as the DataContext. When the view model raises Close,
 * the window closes, and the Closed handler detaches everything, disposes the view model and
 * clears the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using NotificationMessageModule;
using NorvoVio.Models;
using ClientManagementModule.ViewModels;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddParticleTypePhotoWindow.xaml
    /// </summary>
    public partial class AddParticleTypePhotoWindow : RalreTra.Controls.CysavelWindow
    {
        private AddParticleTypePhotoViewModel vm;

        public AddParticleTypePhotoWindow(int ParticleTypeId)
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(AddParticleTypePhotoWindow_Loaded);
            this.Closed += new EventHandler(AddParticleTypePhotoWindow_Closed);
            // Creating it here means the Closed handler has a view model to dispose even if the
            // window never loaded.
            vm = new AddParticleTypePhotoViewModel(ParticleTypeId);
            vm.Close += new EventHandler(vm_Close);

        }

        void AddParticleTypePhotoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
        }

        void AddParticleTypePhotoWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddParticleTypePhotoWindow_Loaded);
            this.Closed -= new EventHandler(AddParticleTypePhotoWindow_Closed);
            if (vm != null)
            {
                vm.Close -= new EventHandler(vm_Close);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        void vm_Close(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
