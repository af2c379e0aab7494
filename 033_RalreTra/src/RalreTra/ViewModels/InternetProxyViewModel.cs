/*
 * Edits the locally stored internet proxy setting. The constructor loads the setting from
 * ClientSyncData into an ItemViewModelBase, which snapshots it for change tracking. Save writes
 * the edited data back and resets the tracker with the setting the store returns. Close first
 * calls Closing, which offers to save unsaved edits, and raises CloseView unless that prompt is
 * cancelled.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Sync;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace RalreTra.ViewModels
{
	public class InternetProxyViewModel : ViewModelBase
	{
		#region Constructor
		public InternetProxyViewModel()
		{
			this.SetupControls();
			this.LoadInternetProxy();
		}

		private void SetupControls()
		{
			//Commands
			this.SetupCommand(() => this.CloseCommand, CloseCommandExecute);
			this.SetupCommand(() => this.SaveCommand, SaveCommandExecute);

		}
		#endregion

		#region Close Command
		public RelayCommand CloseCommand { get; set; }
		private void CloseCommandExecute()
		{
			// Closing returns true only when the user cancelled, and in that case the view is not
			// told to close.
			if (!this.Closing())
			{
				this.CloseView?.Invoke(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Save Command
		public RelayCommand SaveCommand { get; set; }
		private void SaveCommandExecute()
		{
			this.SaveInternetProxy();
			MessageBox.Show("Proxy settings have been saved.", "Settings Saved");
		}
		#endregion

		#region Methods

		private void SaveInternetProxy()
		{
			// UpdateData takes the returned setting as the new original, so HasChanges afterwards
			// compares against the saved values.
			this.InternetProxy.UpdateData(ClientSyncData.Instance.UpdateInternetProxySetting(this.InternetProxy.Data));
		}

		private void LoadInternetProxy()
		{
			this.InternetProxy = new ItemViewModelBase<InternetProxySetting>(FecpakG2DataSync.Sync.ClientSyncData.Instance.ReturnInternetProxySetting());
		}

		/// <summary>
		/// When there are no changes, nothing is asked and false is returned. Yes saves before
		/// returning false, No discards the edits, and Cancel returns true so the caller aborts the
		/// close.
		/// </summary>
		public bool Closing()
		{
			if (this.InternetProxy != null && this.InternetProxy.HasChanges)
			{
				var result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
				if (result == MessageBoxResult.Yes)
				{
					this.SaveInternetProxy();
				}
				else if (result == MessageBoxResult.Cancel)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Events
		public event EventHandler<EventArgs> CloseView;
		#endregion

		#region Public Properties
		private ItemViewModelBase<InternetProxySetting> _InternetProxy;
		public ItemViewModelBase<InternetProxySetting> InternetProxy
		{
			get
			{
				return this._InternetProxy;
			}
			set
			{
				if (!Object.Equals(value, this.InternetProxy))
				{
					this._InternetProxy = value;
					base.RaisePropertyChanged(() => this.InternetProxy);
				}
			}
		}
		#endregion
	}




}
