/*
 * Shows a DrenchSmartDrenchViewModel built for the agent ID given to the constructor and bound as
 * DataContext on Loaded. This window adds no Closing handler and no CloseView subscription, so its
 * close is not routed through the view model. On Closed it only unhooks Loaded and Closed and
 * disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditDrenchSmartDrenchWindow.xaml
    /// </summary>
    public partial class EditDrenchSmartDrenchWindow : RalreTra.Controls.CysavelWindow
    {
        private DrenchSmartDrenchViewModel vm;

        private int AgentID;

        public EditDrenchSmartDrenchWindow(int AgentID)
        {
            InitializeComponent();

            this.AgentID = AgentID;

            Loaded += EditDrenchSmartDrenchWindow_Loaded;
            Closed += EditDrenchSmartDrenchWindow_Closed;
        }

        private void EditDrenchSmartDrenchWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditDrenchSmartDrenchWindow_Loaded;
            Closed -= EditDrenchSmartDrenchWindow_Closed;

            // vm stays null until Loaded has run, so this check skips cleanup when no view model
            // was ever created.
            if (vm != null)
            {
                vm.Dispose();
                // DataContext is cleared after Dispose so that bindings stop pointing at the
                // disposed view model.
                DataContext = null;
                vm = null;
            }
        }

        private void EditDrenchSmartDrenchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new DrenchSmartDrenchViewModel(AgentID);
            DataContext = vm;
        }
    }
}
