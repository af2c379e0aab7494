/*
 * Edits the agent tree through an AgentViewModel that is created and bound on Loaded. Tree
 * selections are passed to the view model in code. A user close commits the focused field and asks
 * CloseSave, which can cancel it. When the view model raises CloseView, the window closes without
 * that check. On Closed every handler is removed and the view model is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.SharedClasses;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditAgentWindow.xaml
    /// </summary>
    public partial class EditAgentWindow : RalreTra.Controls.CysavelWindow
    {
        private AgentViewModel vm;
        public EditAgentWindow()
        {
            InitializeComponent();
            Loaded += EditAgentWindow_Loaded;
            Closed += EditAgentWindow_Closed;
            Closing += EditAgentWindow_Closing;
        }

        void EditAgentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // The close goes ahead only when CloseSave returns true; false keeps the window open.
            e.Cancel = !vm.CloseSave();
        }


        

        void EditAgentWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditAgentWindow_Loaded;
            Closed -= EditAgentWindow_Closed;
            Closing -= EditAgentWindow_Closing;

            if (vm != null) {
                // The window unsubscribes before disposing, so the view model no longer holds a
                // reference to this window's handler.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }


        private void EditAgentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AgentViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }




        /// <summary>
        /// A tree view's selected item cannot be bound, so the picked node is handed to the view
        /// model here.
        /// </summary>
        private void agentTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The vm is null before Loaded and after Closed. The 'as' cast hands over null when
            // the selection is cleared or when the new item is not an AgentTree.
            if (vm != null)
                vm.SelectedAgent = e.NewValue as NorvoVio.Models.AgentTree;
        }

        void vm_CloseView(object sender, EventArgs e)
        {
            // Detaching Closing means the Close below skips CommitFocusedField and CloseSave,
            // because the view model asked for the close itself.
            Closing -= EditAgentWindow_Closing;
            Close();
        }
    }
}
