using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Choose the agent that the next window is scoped to. Returns true with AgentID.
    /// </summary>
    public partial class SelectAgentWindow : CysavelWindow
    {
        private SelectAgentViewModel vm;

        /// <summary>
        /// The chosen agent; set only when one is selected, before the dialog returns true.
        /// </summary>
        public int AgentID { get; private set; }

        public SelectAgentWindow()
        {
            InitializeComponent();

            vm = new SelectAgentViewModel();
            vm.AgentSelected += vm_AgentSelected;
            DataContext = vm;

            Closed += SelectAgentWindow_Closed;
        }

        private void SelectAgentWindow_Closed(object sender, EventArgs e)
        {
            Closed -= SelectAgentWindow_Closed;

            if (vm != null)
            {
                vm.AgentSelected -= vm_AgentSelected;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_AgentSelected(object sender, AgentSelectedEventArgs e)
        {
            AgentID = e.AgentID;
            DialogResult = true;
        }
    }
}
