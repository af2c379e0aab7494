/*
 * Code-behind for a window that adds an individual to a given Mob through an IndividualViewModel.
 * Loaded builds the view model for the Mob, subscribes to IndividualAdded, attaches the Closing
 * check, calls LoadNewIndividual and binds the DataContext. The Closing check runs the
 * focused-field commit helper and cancels the close whenever CloseSave returns false.
 * IndividualAdded removes the check and closes the window, and Closed removes every handler and
 * disposes the view model.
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
    /// Interaction logic for AddIndividualWindow.xaml
    /// </summary>
    public partial class AddIndividualWindow : RalreTra.Controls.CysavelWindow
    {
        private Mob Mob;
        private IndividualViewModel vm;


        public AddIndividualWindow(Mob Mob)
        {
            this.InitializeComponent();
            this.Mob = Mob;
            this.Loaded += new RoutedEventHandler(AddIndividualWindow_Loaded);
            this.Closed += new EventHandler(AddIndividualWindow_Closed);
        }

        void AddIndividualWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddIndividualWindow_Loaded);
            this.Closed -= new EventHandler(AddIndividualWindow_Closed);
            // Closing is attached in Loaded, not in the constructor. Removing a handler that is
            // not attached has no effect, so this line does no harm when IndividualAdded has
            // already removed it.
            this.Closing -= new System.ComponentModel.CancelEventHandler(AddIndividualWindow_Closing);
            if (vm != null)
            {
                vm.IndividualAdded -= new EventHandler(vm_IndividualAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;

            }
        }

        void AddIndividualWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        void AddIndividualWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new IndividualViewModel(Mob);
            vm.IndividualAdded += new EventHandler(vm_IndividualAdded);
            this.Closing += new System.ComponentModel.CancelEventHandler(AddIndividualWindow_Closing);
            vm.LoadNewIndividual();
            this.DataContext = vm;
        }

        void vm_IndividualAdded(object sender, EventArgs e)
        {
            this.Closing -= new System.ComponentModel.CancelEventHandler(AddIndividualWindow_Closing);
            this.Close();
        }
    }
}
