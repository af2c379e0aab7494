/*
 * Code-behind for a window that shows an AddPointToConsiderViewModel for a given lab ID. Loaded
 * creates the view model from the stored ID, hooks PointToConsiderAdded and binds it. That event
 * closes the window, and Closed detaches all three handlers, disposes the view model and clears
 * the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddPointToConsiderWindow.xaml
    /// </summary>
    public partial class AddPointToConsiderWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Lab ID from the constructor, held until Loaded builds the view model with it.
        /// </summary>
        private int labId;
        private AddPointToConsiderViewModel vm;

        public AddPointToConsiderWindow(int labId)
        {
            InitializeComponent();
            this.labId = labId;
            this.Loaded += new RoutedEventHandler(AddPointsToConsiderWindow_Loaded);
            this.Closed += new EventHandler(AddPointsToConsiderWindow_Closed);
        }

        void AddPointsToConsiderWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddPointsToConsiderWindow_Loaded);
            this.Closed -= new EventHandler(AddPointsToConsiderWindow_Closed);
            if (vm != null)
            {
                // This must name the same method that was attached in Loaded, or the removal does
                // nothing.
                vm.PointToConsiderAdded -= new EventHandler(vm_PointsToConsiderAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        void AddPointsToConsiderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddPointToConsiderViewModel(labId);
            vm.PointToConsiderAdded += new EventHandler(vm_PointsToConsiderAdded);
            this.DataContext = vm;
        }

        void vm_PointsToConsiderAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
