/*
 * Code-behind for a window that shows an AddGenericPointToConsiderViewModel for one agent ID. The
 * view model exists only between Loaded and Closed. Loaded creates it from the stored ID and binds
 * it, and its GenericPointToConsiderAdded event closes the window. Closed then detaches the
 * handlers, disposes the view model and drops the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddGenericPointToConsiderWindow.xaml
    /// </summary>
    public partial class AddGenericPointToConsiderWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Kept from the constructor because the view model is not built until Loaded.
        /// </summary>
        private int AgentID;
        private AddGenericPointToConsiderViewModel vm;

        public AddGenericPointToConsiderWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += new RoutedEventHandler(AddGenericPointsToConsiderWindow_Loaded);
            this.Closed += new EventHandler(AddGenericPointsToConsiderWindow_Closed);
        }

        void AddGenericPointsToConsiderWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddGenericPointsToConsiderWindow_Loaded);
            this.Closed -= new EventHandler(AddGenericPointsToConsiderWindow_Closed);
            if (vm != null)
            {
                vm.GenericPointToConsiderAdded -= new EventHandler(vm_GenericPointsToConsiderAdded);
                vm.Dispose();
                // Clearing the DataContext after Dispose leaves no binding pointing at the
                // disposed view model.
                this.DataContext = null;
                vm = null;
            }
        }

        void AddGenericPointsToConsiderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddGenericPointToConsiderViewModel(AgentID);
            vm.GenericPointToConsiderAdded += new EventHandler(vm_GenericPointsToConsiderAdded);
            this.DataContext = vm;
        }

        void vm_GenericPointsToConsiderAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
