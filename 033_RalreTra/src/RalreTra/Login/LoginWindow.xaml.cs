using System;
using System.Windows;
using RalreTra.ViewModels;

namespace RalreTra.Login
{
	/// <summary>
	/// The sign-in window; once signed in it opens the window the delegate makes and closes.
	/// </summary>
	public partial class LoginWindow
	{
		private readonly LoginViewModel vm;
		private readonly Func<Window> nextWindow;

		/// <param name="isStaff">true signs in lab staff, false a client</param>
		/// <param name="nextWindow">makes the window shown after sign-in</param>
		/// <param name="allowOfflineLogin">whether stored credentials may be used without a connection</param>
		public LoginWindow(bool isStaff, Func<Window> nextWindow, bool allowOfflineLogin)
		{
			InitializeComponent();
			this.nextWindow = nextWindow;
			vm = new LoginViewModel(isStaff, allowOfflineLogin);
			DataContext = vm;
			TxtPassword.PasswordChanged += (s, e) => vm.Password = TxtPassword.Password;
			vm.LoggedIn += Vm_LoggedIn;
			BtnCancel.Click += (s, e) => Close();
			Closed += (s, e) => vm.Dispose();
			Loaded += (s, e) => TxtUserName.Focus();
		}

		private void Vm_LoggedIn(object sender, EventArgs e)
		{
			// The completion can come from a worker thread; windows are made on this one.
			Dispatcher.Invoke(new Action(() =>
			{
				Window next = nextWindow?.Invoke();
				if (next != null)
				{
					Application.Current.MainWindow = next;
					next.Show();
				}
				Close();
			}));
		}
	}
}
