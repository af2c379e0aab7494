/*
 * Sends a new password to the web API endpoint chosen by userType and reports the outcome in
 * message boxes. The command first checks that Password and ConfirmPassword are non-blank,
 * ordinally equal and not already being sent. ChangePassword then sets ChangingPassword and posts
 * the JSON body asynchronously, and the completion handler clears the flag. On success, for a
 * client allowed offline login, the new password is stored locally with the ClientAuth passed in
 * and both local databases are migrated before CloseView is raised.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using ValvaRex.Validation;
using RalreTra.Shared;
using CysavelBusRulesData = FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.MigrationUpdater;

namespace RalreTra.ViewModels
{
	public class ChangePasswordViewModel : ViewModelBase
	{
		bool AllowOfflineLogin;
		char userType;
		CysavelBusRulesData.ClientAuth ClientAuth;
		public ChangePasswordViewModel(char userType, bool allowOfflineLogin, CysavelBusRulesData.ClientAuth clientAuth)
		{
			this.userType = userType;
			this.AllowOfflineLogin = allowOfflineLogin;
			this.ClientAuth = clientAuth;
			SetupCommands();
		}

		//Commands
		private void SetupCommands()
		{
			//Command
			ChangePasswordCommand = new RelayCommand(ChangePasswordCommandExecute);
		}

		//ChangePasswordCommand Section
		private RelayCommand _ChangePasswordCommand;
		public RelayCommand ChangePasswordCommand
		{
			get { return _ChangePasswordCommand; }
			set
			{
				_ChangePasswordCommand = value;
				RaisePropertyChanged(() => this.ChangePasswordCommand);
			}
		}

		private bool ChangePasswordCommandCanExecute()
		{
			// The comparison is ordinal, so "Abc" and "abc" do not match. Including
			// ChangingPassword blocks a second request while one is still pending.
			return !string.IsNullOrWhiteSpace(Password) &&
				!string.IsNullOrWhiteSpace(ConfirmPassword) &&
				string.Equals(Password, ConfirmPassword, StringComparison.Ordinal) &&
				!ChangingPassword;
		}

		private void ChangePasswordCommandExecute()
		{
			if (ChangePasswordCommandCanExecute())
			{
				ChangePassword();
			}
			else
			{
				ShowMessage(
					"Please ensure that your new password is the same"
					+ Environment.NewLine + "and not blank");
			}
		}

		// Kept apart so the command runs (e.g. under test) where the window types cannot be loaded.
		private static void ShowMessage(string message)
		{
			MessageBox.Show(message);
		}

		//Public properties
		private string _Password;
		public string Password
		{
			get
			{
				return _Password;
			}
			set
			{
				_Password = value;
				RaisePropertyChanged(() => this.Password);
			}
		}

		private string _ConfirmPassword;
		public string ConfirmPassword
		{
			get
			{
				return _ConfirmPassword;
			}
			set
			{
				_ConfirmPassword = value;
				RaisePropertyChanged(() => this.ConfirmPassword);
			}
		}

		private bool _ChangingPassword;
		public bool ChangingPassword
		{
			get
			{
				return _ChangingPassword;
			}
			set
			{
				_ChangingPassword = value;
				RaisePropertyChanged(() => this.ChangingPassword);
			}
		}

		//change password
		private void ChangePassword()
		{
			ChangingPassword = true;
			var wc = WebFactory.ReturnWebClient();
			// The handler is attached before the upload starts so the completion cannot be missed;
			// the handler detaches itself when it runs.
			wc.UploadStringCompleted += ChangePassword_wc_uploadStringCompleted;
			var data = JsonConvert.SerializeObject(new ChangePasswordModel { NewPass = this.Password });
			// Only 'S', 'R', 'C' and 'T' select an endpoint; for any other value no request is
			// sent.
			switch (this.userType)
			{
				case 'S':
					wc.UploadStringAsync(WebFactory.BuildUri("api/AccountApi/ChangePasswordStaff/"), data);
					break;
				case 'R':
					wc.UploadStringAsync(WebFactory.BuildUri("api/AccountApi/ChangePasswordRep/"), data);
					break;
				case 'C':
					wc.UploadStringAsync(WebFactory.BuildUri("api/AccountApi/ChangePasswordClient/"), data);
					break;
				case 'T':
					wc.UploadStringAsync(WebFactory.BuildUri("api/AccountApi/ChangePasswordTrainee/"), data);
					break;
			}

		}

		private void ChangePassword_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
		{
			var wc = (System.Net.WebClient)sender;
			// Unsubscribing drops the client's reference to this view model before the client is
			// disposed.
			wc.UploadStringCompleted -= ChangePassword_wc_uploadStringCompleted;
			if (e.Error == null)
			{
				// The server reports a problem with a MessageModel body. A null result, as from an
				// empty or "null" response, is treated as success.
				var message = JsonConvert.DeserializeObject<MessageModel>(e.Result);
				if (message != null)
				{
					MessageBox.Show(message.Message);
				}
				else
				{
					MessageBox.Show("Password Updated.");
					if (this.userType == 'C' && this.AllowOfflineLogin)
					{
						// Stores the new password with the ClientAuth given to the constructor,
						// then runs the two database migrations in this order.
						ClientSyncData.Instance.StoreClientAuth(this.Password, this.ClientAuth);
						MigrationUpdater.UpdateMainDatabase();
						MigrationUpdater.UpdateSharedDataSyncDatabase();
					}
					this.CloseView?.Invoke(this, EventArgs.Empty);
				}
			}
			else
			{
				// Transport and HTTP errors go to the shared handler, and the window stays open.
				WebErrorHelper.ProcessWebError(e.Error);
			}
			wc.Dispose();
			// The flag is reset on both the success and the error path, so the command can run
			// again.
			this.ChangingPassword = false;
		}

		public event EventHandler CloseView;

		protected override void DoDispose(bool disposing)
		{
			if (disposing == true)
			{
				// The constructor always sets the command, so it is not null here.
				this.ChangePasswordCommand.Dispose();
			}
		}
	}
}
