/*
 * Backs a control panel whose commands each open one management window modally, for subscription
 * types, client types, contacts, properties or a single client. Its close command asks the hosting
 * view to close through the CloseView event.
 */
using ClientManagementModule.Views;
using System;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class ControlPanelViewModel : ViewModelBase
    {
        public event EventHandler CloseView;

        public ControlPanelViewModel()
        {
            SetupCommands();
        }

        private void SetupCommands()
        {
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            SetupCommand(() => SubscriptionTypesCommand, SubscriptionTypesCommandExecute);
            SetupCommand(() => ClientTypesCommand, ClientTypesCommandExecute);
            SetupCommand(() => ContactsCommand, ContactsCommandExecute);
            SetupCommand(() => PropertiesCommand, PropertiesCommandExecute);
            SetupCommand(() => ClientCommand, ClientCommandExecute);
        }

        public RelayCommand CloseCommand { get; set; }
        private void CloseCommandExecute()
        {
            DoCloseView();
        }

        public RelayCommand SubscriptionTypesCommand { get; set; }
        private void SubscriptionTypesCommandExecute()
        {
            SubscriptionTypeWindow window = new SubscriptionTypeWindow();
            // ShowDialog returns only after the window closes, and the same holds for every window
            // opened below.
            window.ShowDialog();
        }

        public RelayCommand ClientTypesCommand { get; set; }
        private void ClientTypesCommandExecute()
        {
            ClientTypeWindow window = new ClientTypeWindow();
            window.ShowDialog();
        }

        public RelayCommand ContactsCommand { get; set; }
        private void ContactsCommandExecute()
        {
            ContactWindow window = new ContactWindow();
            window.ShowDialog();
        }

        public RelayCommand PropertiesCommand { get; set; }
        private void PropertiesCommandExecute()
        {
            PropertyWindow window = new PropertyWindow();
            // The property window is given its data before ShowDialog, since that call does not
            // return until the window closes.
            window.LoadPropertiesForClient(1);
            window.ShowDialog();
        }

        public RelayCommand ClientCommand { get; set; }
        private void ClientCommandExecute()
        {
            ClientWindow window = new ClientWindow();
            // As with the property window, the client is loaded before the window is shown.
            window.LoadClient(1);
            window.ShowDialog();
        }

        private void DoCloseView()
        {
            // Has no effect when nothing has subscribed to CloseView.
            if (CloseView != null)
                CloseView(this, new System.EventArgs());
        }
    }
}
