/*
 * Backs an about view. It exposes the entry assembly's version and, when the app runs from a
 * ClickOnce network deployment, the deployment version. It also offers commands to open the
 * contact dialog and to ask the view to close. The view model never closes a window itself: Close
 * raises CloseView, and the hosting view must subscribe to that event. Both commands are created
 * once, in the constructor.
 */
using System;
using System.Deployment.Application;
using System.Reflection;
using RalreTra.Help;

namespace RalreTra.ViewModels
{
	public class AboutViewModel : ViewModelBase
	{
		public AboutViewModel()
		{
		    SetupCommands();
		}

		// Commands
		private void SetupCommands()
		{
			//Commands
			this.CloseCommand = new RelayCommand(CloseCommandExecute);
			this.ContactUsCommand = new RelayCommand(ContactUsCommandExecute);
		}

		// Public Properties
		public String Version
		{
		    get
		    {
		        return Assembly.GetEntryAssembly().GetName().Version.ToString();
		    }
		}

		public bool IsNetworkDeployed
		{
		    get
		    {
		        return ApplicationDeployment.IsNetworkDeployed;
		    }
		}

		public string DeploymentVersion
		{
		    get
		    {
		        // CurrentDeployment throws outside a network deployment, so the flag is checked
		        // first and null is returned in that case.
		        return IsNetworkDeployed ? ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString() : null;
		    }
		}


		// ContactUsCommand Section
		private RelayCommand _ContactUsCommand;
		public RelayCommand ContactUsCommand
		{
			get { return _ContactUsCommand; }
			set
			{
				_ContactUsCommand = value;
				RaisePropertyChanged(() => this.ContactUsCommand);
			}
		}

		private bool ContactUsCommandCanExecute()
		{
			return true;
		}

		private void ContactUsCommandExecute()
		{
            var contactUsWindow = new ContactUsWindow(true);
			// ShowDialog blocks this command until the contact window is closed.
			contactUsWindow.ShowDialog();
		}

		// CloseCommand Section
		private RelayCommand _CloseCommand;
		public RelayCommand CloseCommand
		{
			get { return _CloseCommand; }
			set
			{
				_CloseCommand = value;
				RaisePropertyChanged(() => this.CloseCommand);
			}
		}

		private bool CloseCommandCanExecute()
		{
			return true;
		}

		private void CloseCommandExecute()
		{
			if (CloseCommandCanExecute())
			{
				Close();
			}
		}

		private void Close()
		{
			// With no subscriber the invoke does nothing, and the view stays open.
			CloseView?.Invoke(this, EventArgs.Empty);
		}
        public event EventHandler CloseView;

		protected override void DoDispose(bool disposing)
		{
			// Disposing the command unhooks its RequerySuggested handler, and setting the property
			// to null raises PropertyChanged so bound controls release it.
			if (disposing == true && this.CloseCommand != null)
			{
				this.CloseCommand.Dispose();
				this.CloseCommand = null;
			}
		}
	}
}
