/*
 * Code-behind for a window that hosts an AddDrenchViewModel for the agent ID given to the
 * constructor. Loaded builds the view model, subscribes to DrenchAdded and sets the DataContext.
 * DrenchAdded closes the window, and Closed undoes these steps in reverse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddDrenchWindow.xaml
    /// </summary>
    public partial class AddDrenchWindow : RalreTra.Controls.CysavelWindow
    {
        private int AgentID;
        private AddDrenchViewModel vm;

        public AddDrenchWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += new RoutedEventHandler(AddDrenchWindow_Loaded);
            this.Closed += new EventHandler(AddDrenchWindow_Closed);
        }

        void AddDrenchWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddDrenchWindow_Loaded);
            this.Closed -= new EventHandler(AddDrenchWindow_Closed);
            if (vm != null)
            {
                // Removing a new delegate instance works because delegates to the same method on
                // the same target compare equal. Detaching before Dispose means later events from
                // the view model no longer reach this window.
                vm.DrenchAdded -= new EventHandler(vm_DrenchAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        void AddDrenchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddDrenchViewModel(AgentID);
            vm.DrenchAdded += new EventHandler(vm_DrenchAdded);
            this.DataContext = vm;
        }

        void vm_DrenchAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
