using System;
using System.Net;
using DalbeNia.Web.Models;
using RalreTra.Shared;

namespace RalreTra.ViewModels
{
	/// <summary>
	/// Sign-in of a staff member (or a client) through WebFactory; forgotten passwords are sent by
	/// email. What the user needs to read is put in Message.
	/// </summary>
	public class LoginViewModel : ViewModelBase
	{
		private readonly bool isStaff;
		private readonly bool allowOfflineLogin;

		public LoginViewModel(bool isStaff, bool allowOfflineLogin)
		{
			this.isStaff = isStaff;
			this.allowOfflineLogin = allowOfflineLogin;
			SetupCommand(() => LoginCommand, LoginCommandExecute);
			SetupCommand(() => ForgotPasswordCommand, ForgotPasswordCommandExecute);
		}

		/// <summary>
		/// Raised once signed in; the view goes on to the program.
		/// </summary>
		public event EventHandler LoggedIn;

		/// <summary>
		/// Raised when a sign-in or forgot-password call has finished.
		/// </summary>
		public event EventHandler Completed;

		public RelayCommand LoginCommand { get; set; }
		public RelayCommand ForgotPasswordCommand { get; set; }

		private string _UserName;
		public string UserName
		{
			get { return _UserName; }
			set { _UserName = value; RaisePropertyChanged(() => UserName); }
		}

		private string _Password;
		public string Password
		{
			get { return _Password; }
			set { _Password = value; RaisePropertyChanged(() => Password); }
		}

		private bool _IsBusy;
		public bool IsBusy
		{
			get { return _IsBusy; }
			private set { _IsBusy = value; RaisePropertyChanged(() => IsBusy); }
		}

		private string _Message;
		public string Message
		{
			get { return _Message; }
			private set { _Message = value; RaisePropertyChanged(() => Message); }
		}

		private void LoginCommandExecute()
		{
			if (IsBusy)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(Password))
			{
				Message = "Please enter your username and password.";
				return;
			}
			IsBusy = true;
			Message = "Signing in...";
			var model = new LoginModel { UserName = UserName, Password = Password };
			if (isStaff)
			{
				WebFactory.LoginStaff(model, LoginCompleted, allowOfflineLogin);
			}
			else
			{
				WebFactory.LoginClient(model, LoginCompleted, allowOfflineLogin);
			}
		}

		/// <summary>
		/// success: signed in; goOn: false when the sign-in must not go on (a required password
		/// change was refused, or there is no connection, both already told to the user).
		/// </summary>
		private void LoginCompleted(bool success, bool goOn, Exception error)
		{
			IsBusy = false;
			if (success && goOn)
			{
				Message = null;
				LoggedIn?.Invoke(this, EventArgs.Empty);
			}
			else if (!success && goOn)
			{
				Message = IsRefusal(error) || error == null
					? "Incorrect username or password."
					: "Unable to sign in: " + error.Message;
			}
			else
			{
				Message = null;
			}
			Completed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The service answers a wrong username or password with 400, 401 or 404.
		/// </summary>
		private static bool IsRefusal(Exception error)
		{
			var response = (error as WebException)?.Response as HttpWebResponse;
			return response != null && (response.StatusCode == HttpStatusCode.Unauthorized
				|| response.StatusCode == HttpStatusCode.BadRequest
				|| response.StatusCode == HttpStatusCode.NotFound);
		}

		private void ForgotPasswordCommandExecute()
		{
			if (IsBusy)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(UserName))
			{
				Message = isStaff ? "Please enter your username." : "Please enter your email address.";
				return;
			}
			IsBusy = true;
			if (isStaff)
			{
				WebFactory.ForgotPasswordStaff(UserName, ForgotPasswordCompleted);
			}
			else
			{
				WebFactory.ForgotPasswordClient(UserName, ForgotPasswordCompleted);
			}
		}

		private void ForgotPasswordCompleted(bool sent, Exception error)
		{
			IsBusy = false;
			if (error != null)
			{
				Message = "Unable to reset the password: " + error.Message;
			}
			else
			{
				Message = sent
					? "A new password has been sent to your email address."
					: "No account was found for " + UserName + ".";
			}
			Completed?.Invoke(this, EventArgs.Empty);
		}
	}
}
