/*
 * Creates its own recipients view model as DataContext and shows a schedule's recipients once
 * LoadRecipients sets ScheduleId. The window closes when the view model raises CloseView. On
 * Closed it detaches both handlers, disposes the view model and clears DataContext.
 */
using System;
using System.Windows;
using NotificationMessageModule.ViewModels;
using RalreTra.Controls;

namespace NotificationMessageModule
{
    /// <summary>
    /// The recipients of one delivery schedule.
    /// </summary>
    public partial class NotificationMessageRecipientsWindow : CysavelWindow
    {
        private NotificationMessageRecipientsViewModel vm;

        /// <summary>
        /// Shows the recipients of the schedule.
        /// </summary>
        public void LoadRecipients(int scheduleId)
        {
            // Call this only before the window closes, because the Closed handler sets vm to null.
            vm.ScheduleId = scheduleId;
        }

        public NotificationMessageRecipientsWindow()
        {
            InitializeComponent();

            vm = new NotificationMessageRecipientsViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += NotificationMessageRecipientsWindow_Closed;
        }

        private void NotificationMessageRecipientsWindow_Closed(object sender, EventArgs e)
        {
            // Detached first, so this cleanup runs once for the window.
            Closed -= NotificationMessageRecipientsWindow_Closed;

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
            Close();
        }
    }
}
