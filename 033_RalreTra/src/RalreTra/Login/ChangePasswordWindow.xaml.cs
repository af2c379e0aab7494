using System;
using FecpakG2DataSync.Entities;
using RalreTra.ViewModels;

namespace RalreTra.Login
{
	/// <summary>
	/// Sets a new password for the signed-in account. userType: 'S' staff, 'C' client, 'R' rep,
	/// 'T' trainee. The dialog result is true once the password was changed.
	/// </summary>
	public partial class ChangePasswordWindow
	{
		private readonly ChangePasswordViewModel vm;

		public ChangePasswordWindow(char userType)
			: this(userType, false, null)
		{
		}

		public ChangePasswordWindow(char userType, bool allowOfflineLogin, ClientAuth clientAuth)
		{
			InitializeComponent();
			vm = new ChangePasswordViewModel(userType, allowOfflineLogin, clientAuth);
			DataContext = vm;
			TxtPassword.PasswordChanged += (s, e) => vm.Password = TxtPassword.Password;
			TxtConfirmPassword.PasswordChanged += (s, e) => vm.ConfirmPassword = TxtConfirmPassword.Password;
			vm.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(ChangePasswordViewModel.ChangingPassword))
				{
					Dispatcher.Invoke(new Action(() => BtnChange.IsEnabled = !vm.ChangingPassword));
				}
			};
			// The window is shown as a dialog; setting the result closes it.
			vm.CloseView += (s, e) => Dispatcher.Invoke(new Action(() => DialogResult = true));
			BtnCancel.Click += (s, e) => Close();
			Closed += (s, e) => vm.Dispose();
		}
	}
}
