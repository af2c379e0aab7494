/*
 * Shared save prompt and close flow for editor view models. HasChangesPromptSave asks Yes, No or
 * Cancel through the MessageBoxViewModel that the constructor creates. The abstract HasChanges,
 * SaveChanges and UndoChanges supply the answers. ViewClosing raises CloseView only when the
 * prompt allows it.
 */
using System;
using System.Threading.Tasks;
using DelayHelper = ObvoTia.Helpers.DelayHelper;
using MessageBoxViewModel = RalreTra.MessageBoxControl.ViewModels.MessageBoxViewModel;
using MessageResult = RalreTra.MessageBoxControl.ViewModels.MessageResult;

namespace RalreTra.ViewModels
{
	public abstract class ViewModelBaseExtendedBase : ViewModelBase
	{
		public event EventHandler CloseView;

		protected abstract bool HasChanges();

		protected abstract Task<bool> SaveChanges();

		protected abstract Task UndoChanges();

		#region MessageBoxViewModel

		private MessageBoxViewModel _MessageBoxViewModel;

		public MessageBoxViewModel MessageBoxViewModel
		{
			get
			{
				return _MessageBoxViewModel;
			}
			set
			{
				if (Equals(value, MessageBoxViewModel))
				{
					return;
				}

				_MessageBoxViewModel = value;
				RaisePropertyChanged(() => MessageBoxViewModel);
			}
		}

		#endregion

		/// <summary>
		/// The close event is raised after a 125 ms delay rather than immediately.
		/// </summary>
		public async Task ViewClosing()
		{
			if (await HasChangesPromptSave())
			{
				DelayHelper.DelayActionAndStart(() => DoCloseView(), TimeSpan.FromMilliseconds(125));
			}
		}

		/// <summary>
		/// Returning true means the caller may proceed. It returns true with no prompt when there
		/// are no changes, and also after "Yes" with a successful save or after "No" with undone
		/// changes. A failed save or "Cancel" returns false. Any other result falls through to
		/// true.
		/// </summary>
		protected async Task<bool> HasChangesPromptSave()
		{
			if (HasChanges())
			{
				MessageResult result = await MessageBoxViewModel.DisplayMessage("Would you like to save your changes?", MessageBoxControl.ViewModels.MessageButton.YesNoCancel);

				switch (result)
				{
					case MessageResult.Yes:
						if (!await SaveChanges())
						{
							return false;
						}
						break;
					case MessageResult.No:
						await UndoChanges();
						break;
					case MessageResult.Cancel:
						return false;
				}
			}

			return true;
		}

		protected void DoCloseView()
		{
			CloseView?.Invoke(this, EventArgs.Empty);
		}

		public ViewModelBaseExtendedBase()
		{
			// Created here so that HasChangesPromptSave and SaveChanges always have a message box
			// to display prompts with.
			MessageBoxViewModel = new MessageBoxViewModel();
		}
	}
}
