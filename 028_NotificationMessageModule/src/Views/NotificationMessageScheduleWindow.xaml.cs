using System;
using System.Windows;
using NotificationMessageModule.ViewModels;
using RalreTra.Controls;

namespace NotificationMessageModule
{
    /// <summary>
    /// The delivery schedules of one notification message.
    /// </summary>
    public partial class NotificationMessageScheduleWindow : CysavelWindow
    {
        private NotificationMessageScheduleViewModel vm;

        /// <summary>
        /// Shows the delivery schedules of the message.
        /// </summary>
        public void LoadSchedule(int messageId)
        {
            vm.MessageId = messageId;
        }

        public NotificationMessageScheduleWindow()
        {
            InitializeComponent();

            vm = new NotificationMessageScheduleViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += NotificationMessageScheduleWindow_Closing;
            Closed += NotificationMessageScheduleWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first. True from Closing means a save was started:
        /// the window stays open and the view model closes it when the save is done.
        /// </summary>
        private void NotificationMessageScheduleWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = vm.Closing();
        }

        private void NotificationMessageScheduleWindow_Closed(object sender, EventArgs e)
        {
            Closing -= NotificationMessageScheduleWindow_Closing;
            Closed -= NotificationMessageScheduleWindow_Closed;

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
            Closing -= NotificationMessageScheduleWindow_Closing;
            Close();
        }
    }
}
