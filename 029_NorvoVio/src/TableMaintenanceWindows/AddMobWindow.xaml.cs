/*
 * Code-behind for a window that adds a mob. Loaded creates an AddMobViewModel, subscribes to
 * MobAdded and binds it, and MobAdded closes the window. Closed detaches the handlers, disposes
 * the view model and clears the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddMobWindow.xaml
    /// </summary>
    public partial class AddMobWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Lives from Loaded to Closed and is null outside that span.
        /// </summary>
        private AddMobViewModel vm;

        public AddMobWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddMobWindow_Loaded);
            this.Closed += new EventHandler(AddMobWindow_Closed);
        }

        void AddMobWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddMobWindow_Loaded);
            this.Closed -= new EventHandler(AddMobWindow_Closed);
            if (vm != null)
            {
                vm.MobAdded -= new EventHandler(vm_MobAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        void AddMobWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddMobViewModel();
            vm.MobAdded += new EventHandler(vm_MobAdded);
            this.DataContext = vm;
        }

        /// <summary>
        /// This class attaches no Closing handler, so the close goes straight on to the Closed
        /// cleanup.
        /// </summary>
        void vm_MobAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
