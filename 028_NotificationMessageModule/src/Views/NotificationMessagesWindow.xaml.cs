using System;
using System.Windows;
using NotificationMessageModule.ViewModels;
using RalreTra.Controls;

namespace NotificationMessageModule
{
    /// <summary>
    /// The notification messages of an agent: new, edit, schedules.
    /// </summary>
    public partial class NotificationMessagesWindow : CysavelWindow
    {
        private NotificationMessagesViewModel vm;

        public NotificationMessagesWindow()
        {
            InitializeComponent();

            vm = new NotificationMessagesViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
            agentTree.SelectedItemChanged += agentTree_SelectedItemChanged;

            Closing += NotificationMessagesWindow_Closing;
            Closed += NotificationMessagesWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first. True from Closing means a save was started:
        /// the window stays open and the view model closes it when the save is done.
        /// </summary>
        private void NotificationMessagesWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = vm.Closing();
        }

        private void NotificationMessagesWindow_Closed(object sender, EventArgs e)
        {
            Closing -= NotificationMessagesWindow_Closing;
            Closed -= NotificationMessagesWindow_Closed;
            agentTree.SelectedItemChanged -= agentTree_SelectedItemChanged;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        /// <summary>
        /// The tree's selection is read-only to bindings, so the picked agent is handed on here.
        /// </summary>
        private void agentTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (vm != null && e.NewValue is NorvoVio.Models.AgentTree)
            {
                vm.SelectedAgent = (NorvoVio.Models.AgentTree)e.NewValue;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // Closing is detached first: the view model asked to close, so no save prompt.
            Closing -= NotificationMessagesWindow_Closing;
            Close();
        }
    }
}
