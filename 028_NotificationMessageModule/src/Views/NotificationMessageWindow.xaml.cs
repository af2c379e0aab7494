using System;
using System.Windows;
using NotificationMessageModule.ViewModels;
using RalreTra.Controls;

namespace NotificationMessageModule
{
    /// <summary>
    /// Adds or edits one notification message.
    /// </summary>
    public partial class NotificationMessageWindow : CysavelWindow
    {
        private NotificationMessageViewModel vm;

        public void NewNotificationMessage(int agentId)
        {
            vm.NewNotificationMessage(agentId);
        }

        public void EditNotificationMessage(int messageId)
        {
            vm.EditNotificationMessage(messageId);
        }

        public NotificationMessageWindow()
        {
            InitializeComponent();

            vm = new NotificationMessageViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += NotificationMessageWindow_Closing;
            Closed += NotificationMessageWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first. True from Closing means a save was started:
        /// the window stays open and the view model closes it when the save is done.
        /// </summary>
        private void NotificationMessageWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = vm.Closing();
        }

        private void NotificationMessageWindow_Closed(object sender, EventArgs e)
        {
            Closing -= NotificationMessageWindow_Closing;
            Closed -= NotificationMessageWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // Closing is detached first: the view model asked to close, so no save prompt.
            Closing -= NotificationMessageWindow_Closing;
            Close();
        }
    }
}
