/*
 * Starts the WPF application. OnStartup hooks up error logging and web startup, then shows a modal
 * update window and hands it ContinueStartup as a callback. ContinueStartup runs a proxy database
 * migration and sets static delegates, so other view models can open client and staff windows and
 * get their results back. It then shows the login window, which is given a factory for the main
 * window. OnExit logs out of WebFactory.
 */
using System;
using System.Windows;

using RalreTra.Shared;
using NorvoVio.Shared;
using RalreTra.ErrorLogger;
using RalreTra.Login;
using NorvoVio.Shared.ViewModels;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using System.Windows.Controls;
using NotificationMessageModule.ViewModels;
using RalreTra.EntityFractory;
using FecpakG2DataSync.MigrationUpdater;
using UpdateUI;
using System.Windows.Threading;
using System.Windows.Interop;

namespace NorvoVio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private void DoOnStartup(System.Windows.StartupEventArgs e)
        {

            Action continueStartup = () => {
                ContinueStartup(e);
            };

            // ContinueStartup is reached only through the action passed here, so the rest of
            // startup depends on the update window calling it; ShowDialog blocks until that window
            // closes.
            UpdateWindow updateWindow = new UpdateWindow("https://deploy.example/SquirrelApps/FECPAKG2Lab", continueStartup, e, "FECPAK G2 Lab");
            updateWindow.ShowDialog();

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // setup error catching
            ErrorLogHelper.HookupErrors(this, Repository.ProgramID);

            WebFactory.AppStartup(e);
            
            base.OnStartup(e);
            DoOnStartup(e);
        }

        protected void ContinueStartup(StartupEventArgs e)
        {

            // UPDATE InternetProxyServer DATABASE
            MigrationUpdater.UpdateInternetProxyDatabase();

            // delegate used to create a new client
            SearchClientViewModel.NewClientWindowFunction = delegate(Staff staffMember) {

                // An agent must be picked before registration opens; cancelling either dialog
                // returns null, so the caller gets a client id only when both dialogs return true.
                TableMaintenanceWindows.SelectAgentWindow agentSelection = new TableMaintenanceWindows.SelectAgentWindow();
                if (agentSelection.ShowDialog() == true)
                {
                    ClientWindows.RegisterClientWindow registerClientWindow = new ClientWindows.RegisterClientWindow(agentSelection.AgentID, staffMember);
                    if (registerClientWindow.ShowDialog() == true)
                    {
                        int? clientId = registerClientWindow.ClientId;
                        return clientId;
                    }
                }
                return null;
            };


            NotificationMessageRecipientsViewModel.SearchClientFunction = delegate
            {

                ClientWindows.SearchClientWindow searchClients = new ClientWindows.SearchClientWindow(false);
                if (searchClients.ShowDialog() == true)
                {
                    int clientId = searchClients.ClientId;
                    string clientEmail = searchClients.ClientEmail;

                    return clientId + "," + clientEmail;
                }

                return null;
            };

            NotificationMessageRecipientsViewModel.SearchStaffFunction = delegate {

                // Returns the nullable StaffId directly, or null when cancelled.
                StaffWindows.SearchStaffWindow searchStaff = new StaffWindows.SearchStaffWindow();

                if (searchStaff.ShowDialog() == true)
                {
                    return searchStaff.StaffId;
                }

                return null;
            };

            NotificationMessageRecipientsViewModel.SearchStaffEmail = delegate {

                StaffWindows.SearchStaffWindow searchStaff = new StaffWindows.SearchStaffWindow();

                if (searchStaff.ShowDialog() == true)
                {
                    string staffEmail = searchStaff.StaffEmail;
                    int? staffId = searchStaff.StaffId;
                    return staffEmail + "," + staffId;
                }

                return null;
            };


            base.OnStartup(e);


            // Initialize the display, and run the bound window
            LoginWindow loginWindow = new LoginWindow(true, delegate() { return new MainWindow(); }, false);
            // The login window gets a delegate rather than a MainWindow, so the main window is
            // built only when that delegate is called.
            loginWindow.Show();
        }


        protected override void OnExit(ExitEventArgs e)
        {
            // Logout pairs with WebFactory.AppStartup in OnStartup and runs before the base exit
            // handling.
            WebFactory.Logout();
            base.OnExit(e);
        }



    }
}
