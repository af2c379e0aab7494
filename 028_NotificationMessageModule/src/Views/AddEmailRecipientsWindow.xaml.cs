using System;
using NotificationMessageModule.ViewModels;
using RalreTra.Controls;

namespace NotificationMessageModule
{
    /// <summary>
    /// Takes email addresses to add as recipients of the schedule shown by the calling recipients
    /// view model, which is this window's DataContext and stays the caller's.
    /// </summary>
    public partial class AddEmailRecipientsWindow : CysavelWindow
    {
        private NotificationMessageRecipientsViewModel vm;

        public AddEmailRecipientsWindow(NotificationMessageRecipientsViewModel vm)
        {
            InitializeComponent();

            this.vm = vm;
            DataContext = vm;
            vm.CloseAddEmailRecipientsWindow += vm_CloseAddEmailRecipientsWindow;
            Closed += AddEmailRecipientsWindow_Closed;
        }

        private void AddEmailRecipientsWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddEmailRecipientsWindow_Closed;
            vm.CloseAddEmailRecipientsWindow -= vm_CloseAddEmailRecipientsWindow;
            DataContext = null;
        }

        private void vm_CloseAddEmailRecipientsWindow(object sender, EventArgs e)
        {
            Close();
        }
    }
}
