/*
 * Shows the ICD records for one agent. The agent ID is held until Loaded, which builds a view
 * model for that agent and binds it. There is no Closing handler, so closing never waits on a save
 * check. On Closed the view model is disposed and unbound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditAgentICDRecordWindow.xaml
    /// </summary>
    public partial class EditAgentICDRecordWindow : RalreTra.Controls.CysavelWindow
    {
        private AgentICDRecordViewModel vm;
        private int AgentID;

        public EditAgentICDRecordWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            Loaded += EditAgentICDRecordWindow_Loaded;
            Closed += EditAgentICDRecordWindow_Closed;
        }

        void EditAgentICDRecordWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditAgentICDRecordWindow_Loaded;
            Closed -= EditAgentICDRecordWindow_Closed;

            // The view model exists only after Loaded, so this check covers a window that closes
            // before it has loaded.
            if (vm != null) {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditAgentICDRecordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AgentICDRecordViewModel(AgentID);
            DataContext = vm;
        }

    }
}
