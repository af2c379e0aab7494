/*
 * Shows one inactive client and offers to reactivate it. Activate runs only for staff with
 * ClientMaintenancePerm. It opens the client's edit window modally, then reloads the client, and
 * raises CloseView if the client is now active. Close also reloads the client before raising
 * CloseView, so listeners see any saved edit. The client is fetched only by these commands, not in
 * the constructor.
 */
using System;
using System.Runtime.CompilerServices;
using RalreTra.ViewModels;
using NorvoVio.Models;
using RalreTra.Shared;
using ObvoTia.Helpers;
using NorvoVio.ClientWindows;
using System.Windows;

namespace NorvoVio.ViewModels
{
    public class ClientInactiveViewModel : ViewModelBase
    {
        /// <summary>
        /// Client id used both in the load URL and by the edit window.
        /// </summary>
        private int ClientID;


        public ClientInactiveViewModel(int clientId)
            : base()
        {
            SetupCommands();

            ClientID = clientId;

   
        }

        private void SetupCommands()
        {
            ActivateCommand = new RelayCommand(ActivateCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);
        }
        /// <summary>
        /// Blocks the calling thread while it downloads, then replaces Client with the result.
        /// </summary>
        private void LoadClient()
        {
            var clientString = RalreTra.Shared.WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("api/client/client/" + ClientID.ToString()));
            Client = Newtonsoft.Json.JsonConvert.DeserializeObject<Client>(clientString);
        }


        #region Models

        private Client _Client;
        public Client Client
        {
            get { return _Client; }
            set { _Client = value; RaisePropertyChanged(() => Client); }
        }


        #endregion Models

        #region Exit

        public event EventHandler CloseView;

        #endregion Exit
        
        #region LogsClient Commands

        private RelayCommand _ActivateCommand;
        public RelayCommand ActivateCommand
        {
            get { return _ActivateCommand; }
            set { _ActivateCommand = value; RaisePropertyChanged(() => ActivateCommand); }
        }
        /// <summary>
        /// The permission comes from the staff member stored on WebFactory.
        /// </summary>
        private bool ActivateCommandCanExecute()
        {
            return WebFactory.Staff.ClientMaintenancePerm;
        }
        private void ActivateCommandExecute()
        {
            // Without permission, the user is told whom to contact and nothing is opened.
            if (!ActivateCommandCanExecute())
            {
                ShowMessage("Please contact the Client Administrator to activate the client");
                return;
            }

            ActivateClient();
        }
        private void ActivateClient()
        {
            // The edit window is modal, so the reload below sees any saved change.
            OpenEditClient();

            // return after possible client edit
            LoadClient();

            // Closes only once the reloaded client is active. Otherwise the view stays open for
            // another try.
            if (Client.Active)
            {
                CloseView(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace the edit window.
        /// </summary>
        protected virtual void OpenEditClient()
        {
            EditClientWindow wind = new EditClientWindow(ClientID);
            wind.ShowDialog();
        }

        /// <summary>
        /// The WPF call of this screen's message, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { System.Windows.MessageBox.Show(text); }

        #endregion LogsClient Commands
        #region Exit Methods

        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set { _CloseCommand = value; RaisePropertyChanged(() => CloseCommand); }
        }
        /// <summary>
        /// Reloads before closing, so Client reflects any edit saved through Activate.
        /// </summary>
        private void CloseCommandExecute()
        {
            // return after possible client edit
            LoadClient();

            CloseView(this, EventArgs.Empty);
        }



        #endregion Exit Methods



        /// <summary>
        /// When disposing is true, disposes both commands.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                ActivateCommand.Dispose();
                CloseCommand.Dispose();

            }
        }
    }
}
