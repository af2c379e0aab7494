/*
 * Edits a single notification message. EditNotificationMessage sets MessageId, which loads the
 * message through NotificationMessageLoader and wraps it in Message. NewNotificationMessage
 * instead builds a blank message for an agent. Saving sends Message.Data to the loader, replaces
 * Message with one built from the returned data, and then runs any continuation. The schedule
 * window opens only for a message that is stored and has no pending edits.
 */
using NotificationMessageModule.Data;
using NotificationMessageModule.Model;
using NotificationMessageModule.ViewModels.ItemViewModels;
using System;
using System.Windows;
using RalreTra.ViewModels;

namespace NotificationMessageModule.ViewModels
{
    public class NotificationMessageViewModel : ViewModelBase
    {
        public NotificationMessageViewModel()
        {
            SetupCommands();
        }
        #region Commands
        private void SetupCommands()
        {
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            SetupCommand(() => SaveCommand, SaveCommandExecute);
            SetupCommand(() => MessageScheduleCommand, MessageScheduleCommandExecute);
        }
        public RelayCommand CloseCommand
        {
            get;
            set;
        }
        private void CloseCommandExecute()
        {
            if (Closing() == false)
                DoClose();
        }
        /// <summary>
        /// True means a save was started and DoClose will run from its callback. If the subject is
        /// null, SaveMessage only shows a prompt, so the view stays open.
        /// </summary>
        public bool Closing()
        {
            if (Message != null && Message.HasChanges &&
                RalreTra.Controls.ConfirmationPromptWindow.Show("Save Changes", "Would you like to save your changes before closing?") == MessageBoxResult.Yes)
            {
                SaveMessage(DoClose);
                return true;
            }
            return false;
        }
        private void DoClose()
        {
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
        }
        public RelayCommand SaveCommand
        {
            get;
            set;
        }
        private void SaveCommandExecute()
        {
            if (Message == null)
            {
                MessageBox.Show("Please wait for the Message details to load.");
                return;
            }
            SaveMessage(null);
        }
        public RelayCommand MessageScheduleCommand
        {
            get;
            set;
        }
        private void MessageScheduleCommandExecute()
        {
            if (Message == null)
            {
                MessageBox.Show("Please wait for the Message details to load.");
                return;
            }
            // Schedules are loaded by Message.Data.Id, so the message must be stored, with an Id
            // above zero, and have no pending edits.
            if (Message.Data.Id <= 0 || Message.HasChanges)
            {
                MessageBox.Show("Please Save the Message details.");
                return;
            }
            var window = new NotificationMessageScheduleWindow();
            window.LoadSchedule(Message.Data.Id);
            window.ShowDialog();
        }
        #endregion

        private int? _MessageId;
        public int? MessageId
        {
            get { return _MessageId; }
            set
            {
                if (!object.Equals(value, MessageId))
                {
                    _MessageId = value;
                    RaisePropertyChanged(() => MessageId);
                    LoadMessage();
                }
            }
        }
        private NotificationMessageItemViewModel _message;
        public NotificationMessageItemViewModel Message
        {
            get { return _message; }
            set
            {
                if (!object.Equals(value, Message))
                {
                    _message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }
        #region Close
        public event EventHandler CloseView;
        #endregion

        /// <summary>
        /// The order matters: clearing MessageId reloads and sets Message to null when the Id
        /// changes. The blank message must therefore be assigned afterwards.
        /// </summary>
        public void NewNotificationMessage(int agentId)
        {
            MessageId = null;
            Message = new NotificationMessageItemViewModel(new NotificationMessage { AgentId = agentId });
        }
        public void EditNotificationMessage(int messageId)
        {
            MessageId = messageId;
        }

        private void LoadMessage()
        {
            if (MessageId == null)
            {
                Message = null;
                return;
            }
            NotificationMessageLoader.LoadNotificationMessage(MessageId.Value, NotificationMessageReturned);
        }
        private void NotificationMessageReturned(NotificationMessage result)
        {
            Message = new NotificationMessageItemViewModel(result);
        }
        /// <summary>
        /// Callers make sure Message is not null. Only a null subject blocks the save; an empty
        /// subject is sent as it is.
        /// </summary>
        private void SaveMessage(Action continueWith)
        {
            Action<NotificationMessage> notificationSaved = result => { SaveNotificationMessageComplete(result, continueWith); };
            if (Message.Data.Subject != null)
            {
                NotificationMessageLoader.SaveNotificationMessage(Message.Data, notificationSaved);
            }
            else
            {
                System.Windows.MessageBox.Show("Please enter subject.");
            }
        }
        /// <summary>
        /// The continuation, which is DoClose when closing, runs before the confirmation box is
        /// shown.
        /// </summary>
        private void SaveNotificationMessageComplete(NotificationMessage result, Action continueWith)
        {
            Message = new NotificationMessageItemViewModel(result);
            if (continueWith != null)
            {
                continueWith();
            }
            System.Windows.MessageBox.Show("Notification message Add/Edited successfully.");
        }

        protected override void DoDispose(bool disposing)
        {
        }
    }
}
