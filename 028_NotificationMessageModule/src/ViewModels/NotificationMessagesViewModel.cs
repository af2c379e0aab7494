/*
 * Lists notification messages per agent. The constructor schedules an agent load after 125 ms and
 * keeps a delayed message load in loadDataDelay. Selecting an agent, switching
 * ShowClientNotifications, or closing the edit window restarts that delay. AgentsReturned selects
 * the first agent, which leads to the message load, and NotificationMessagesReturned selects the
 * first message. New and Edit open NotificationMessageWindow modally and reload the list after it
 * closes.
 */
using NotificationMessageModule.Data;
using NotificationMessageModule.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.ViewModels;

namespace NotificationMessageModule.ViewModels
{
    public class NotificationMessagesViewModel : ViewModelBase
    {
        /// <summary>
        /// The message load is always run by restarting this delay rather than by calling
        /// LoadNotificationMessages directly.
        /// </summary>
        DelayHelper loadDataDelay;
        public NotificationMessagesViewModel()
        {
            SetupCommands();
            // The startup agent load is started here. The message load is only created here, and
            // each later RestartDelay call runs it.
            DelayHelper.DelayActionAndStart(LoadStartupData, TimeSpan.FromMilliseconds(125));
            loadDataDelay = DelayHelper.DelayAction(LoadNotificationMessages, TimeSpan.FromMilliseconds(125));
        }
        #region Commands
        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            NewMessageCommand = new RelayCommand(NewMessageCommandExecute);
            EditMessageCommand = new RelayCommand(EditMessageCommandExecute);
        }
        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            private set
            {
                if (!object.Equals(value, CloseCommand))
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }
        private void CloseCommandExecute()
        {
            if (Closing() == false)
                DoClose();
        }
        /// <summary>
        /// Nothing in this view can be left unsaved, so the close command always closes at once.
        /// </summary>
        public bool Closing()
        {
            return false;
        }

        private void DoClose()
        {
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
        }

        private RelayCommand _NewMessageCommand;
        public RelayCommand NewMessageCommand
        {
            get { return _NewMessageCommand; }
            private set
            {
                if (!object.Equals(value, NewMessageCommand))
                {
                    _NewMessageCommand = value;
                    RaisePropertyChanged(() => NewMessageCommand);
                }
            }
        }
        private void NewMessageCommandExecute()
        {
            // A new message belongs to an agent, so an agent must be selected first.
            if (SelectedAgent == null)
            {
                System.Windows.MessageBox.Show("Please select an Agent.");
                return;
            }
            var window = new NotificationMessageWindow();
            window.NewNotificationMessage(SelectedAgent.AgentID);
            window.ShowDialog();
            // ShowDialog blocks until the window closes, so the reload picks up whatever was saved
            // there.
            loadDataDelay.RestartDelay();
        }

        private RelayCommand _EditMessageCommand;
        public RelayCommand EditMessageCommand
        {
            get { return _EditMessageCommand; }
            private set
            {
                if (!object.Equals(value, EditMessageCommand))
                {
                    _EditMessageCommand = value;
                    RaisePropertyChanged(() => EditMessageCommand);
                }
            }
        }
        private void EditMessageCommandExecute()
        {
            if (SelectedMessage == null)
            {
                System.Windows.MessageBox.Show("Please select a message to edit.");
                return;
            }
            var window = new NotificationMessageWindow();
            // The edit window loads the message by its Id.
            window.EditNotificationMessage(SelectedMessage.Id);
            window.ShowDialog();
            loadDataDelay.RestartDelay();
        }
        #endregion
        #region Close
        public event EventHandler CloseView;
        #endregion

        private ObservableCollection<NotificationMessage> _NotificationMessages;
        public ObservableCollection<NotificationMessage> NotificationMessages
        {
            get { return _NotificationMessages; }
            private set
            {
                if (!object.Equals(value, NotificationMessages))
                {
                    _NotificationMessages = value;
                    RaisePropertyChanged(() => NotificationMessages);
                }
            }
        }
        private NotificationMessage _SelectedMessage;
        public NotificationMessage SelectedMessage
        {
            get { return _SelectedMessage; }
            set
            {
                if (!object.Equals(value, SelectedMessage))
                {
                    _SelectedMessage = value;
                    RaisePropertyChanged(() => SelectedMessage);
                }
            }
        }
        #region Agents
        private bool _ShowClientNotifications;
        public bool ShowClientNotifications
        {
            get { return _ShowClientNotifications; }
            set
            {
                if (value != ShowClientNotifications)
                {
                    _ShowClientNotifications = value;
                    RaisePropertyChanged(() => ShowClientNotifications);
                    // The agent list reloads for the new mode; the message list is cleared until an
                    // agent from the new list is selected.
                    SelectedAgent = null;
                    // The agent list is loaded for the new mode. When it arrives, AgentsReturned
                    // selects the first agent, which restarts the delay again.
                    LoadAgents();
                    loadDataDelay.RestartDelay();
                }
            }
        }
        private ObservableCollection<AgentTree> _Agents;
        public ObservableCollection<AgentTree> Agents
        {
            get { return _Agents; }
            set
            {
                if (!object.Equals(value, Agents))
                {
                    _Agents = value;
                    RaisePropertyChanged(() => Agents);
                }
            }
        }
        private AgentTree _SelectedAgent;
        public AgentTree SelectedAgent
        {
            get { return _SelectedAgent; }
            set
            {
                if (!object.Equals(value, SelectedAgent))
                {
                    _SelectedAgent = value;
                    RaisePropertyChanged(() => SelectedAgent);
                    // Clearing the agent does not reload the messages here; callers that clear it
                    // restart the delay themselves.
                    if (value != null)
                        loadDataDelay.RestartDelay();
                }
            }
        }
        #endregion
        private void LoadStartupData()
        {
            LoadAgents();
        }
        private void LoadAgents()
        {
            AgentLoader.LoadNotificationMessageAgents(ShowClientNotifications, AgentsReturned);
        }
        /// <summary>
        /// A null result empties the list. An empty result leaves SelectedAgent as it was.
        /// Otherwise the first agent is selected, which restarts the message load.
        /// </summary>
        private void AgentsReturned(IEnumerable<AgentTree> result)
        {
            if (result == null)
            {
                Agents = new ObservableCollection<AgentTree>();
                return;
            }
            Agents = new ObservableCollection<AgentTree>(result);
            if (Agents.Any())
            {
                SelectedAgent = Agents.First();
                // IsSelected is set on the item itself as well as through SelectedAgent.
                SelectedAgent.IsSelected = true;
            }
        }
        /// <summary>
        /// With no agent the list is emptied without calling the loader. Otherwise messages are
        /// queried for the current mode and agent Id.
        /// </summary>
        private void LoadNotificationMessages()
        {
            if (SelectedAgent == null)
            {
                NotificationMessages = new ObservableCollection<NotificationMessage>();
                return;
            }
            NotificationMessageLoader.LoadNotificationMessages(ShowClientNotifications, SelectedAgent.AgentID, NotificationMessagesReturned);
        }
        /// <summary>
        /// A null or empty result leaves SelectedMessage unchanged; otherwise the first message is
        /// selected.
        /// </summary>
        private void NotificationMessagesReturned(IEnumerable<NotificationMessage> result)
        {
            if (result == null)
            {
                NotificationMessages = new ObservableCollection<NotificationMessage>();
                return;
            }
            NotificationMessages = new ObservableCollection<NotificationMessage>(result);
            if (NotificationMessages.Any())
            {
                SelectedMessage = NotificationMessages.First();
            }
        }

        /// <summary>
        /// Disposes and clears the three commands created in SetupCommands.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                    CloseCommand = null;
                }
                if (EditMessageCommand != null)
                {
                    EditMessageCommand.Dispose();
                    EditMessageCommand = null;
                }
                if (NewMessageCommand != null)
                {
                    NewMessageCommand.Dispose();
                    NewMessageCommand = null;
                }
            }
        }

    }
}
