/*
 * Runs a service type and animal type editing screen for one agent id. On Loaded, the id is passed
 * to a new ServiceTypeAnimalTypeViewModel that becomes the data context. After Closed, the
 * handlers are removed and the view model is disposed. There is no Closing handler, so closing
 * never waits on the view model.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Helpers;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditServiceTypeAnimalTypeWindow.xaml
    /// </summary>
    public partial class EditServiceTypeAnimalTypeWindow : CysavelWindow
    {
        private ServiceTypeAnimalTypeViewModel vm = null;
        /// <summary>
        /// Kept from the constructor only to build the view model on load.
        /// </summary>
        private int AgentID;

        public EditServiceTypeAnimalTypeWindow(int AgentID)
        {
            this.InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += EditServiceTypeAnimalTypeWindow_Loaded;
            this.Closed += EditServiceTypeAnimalTypeWindow_Closed;
        }

        private void EditServiceTypeAnimalTypeWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditServiceTypeAnimalTypeWindow_Loaded;
            this.Closed -= EditServiceTypeAnimalTypeWindow_Closed;
            // vm remains null if the window closes before Loaded, and the check skips cleanup in
            // that case.
            if (vm != null)
            {
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditServiceTypeAnimalTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ServiceTypeAnimalTypeViewModel(AgentID);
            this.DataContext = vm;
        }


    }

}
