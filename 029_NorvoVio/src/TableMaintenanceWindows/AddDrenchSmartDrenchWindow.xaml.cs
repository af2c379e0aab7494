/*
 * Code-behind for a window bound to an AddDrenchSmartDrenchViewModel built for one agent ID. The
 * view model is created on Loaded, and its DrenchSmartDrenchAdded event closes the window. The
 * Closed handler then detaches both window handlers and the view-model handler, disposes the view
 * model and clears the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddDrenchSmartDrenchWindow.xaml
    /// </summary>
    public partial class AddDrenchSmartDrenchWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Agent ID passed to the constructor and held until Loaded, when it is handed to the view
        /// model.
        /// </summary>
        private int AgentID;
        private AddDrenchSmartDrenchViewModel vm;

        public AddDrenchSmartDrenchWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += new RoutedEventHandler(AddDrenchSmartDrenchWindow_Loaded);
            this.Closed += new EventHandler(AddDrenchSmartDrenchWindow_Closed);
        }

        void AddDrenchSmartDrenchWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddDrenchSmartDrenchWindow_Loaded);
            this.Closed -= new EventHandler(AddDrenchSmartDrenchWindow_Closed);
            // vm is null if the window closes before Loaded has run, and then there is nothing to
            // release.
            if (vm != null)
            {
                vm.DrenchSmartDrenchAdded -= new EventHandler(vm_DrenchSmartDrenchAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }


        void AddDrenchSmartDrenchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddDrenchSmartDrenchViewModel(AgentID);
            vm.DrenchSmartDrenchAdded += new EventHandler(vm_DrenchSmartDrenchAdded);
            this.DataContext = vm;
        }

        void vm_DrenchSmartDrenchAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
