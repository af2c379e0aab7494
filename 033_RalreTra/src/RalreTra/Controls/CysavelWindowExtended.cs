using System;
using System.ComponentModel;
using System.Windows;
using RalreTra.MessageBoxControl.ViewModels;
using RalreTra.ViewModels;

namespace RalreTra.Controls
{
	/// <summary>
	/// Window for an editing view model (ViewModelBaseExtendedBase, its DataContext): closing the
	/// window first asks the view model, which prompts to save; the view model's CloseView closes
	/// the window, and its message box is shown as a dialog over the window.
	/// </summary>
	public class CysavelWindowExtended : CysavelWindow
	{
		private ViewModelBaseExtendedBase hookedViewModel;
		private bool closeConfirmed;

		public CysavelWindowExtended()
		{
			DataContextChanged += (s, e) => HookViewModel(BaseViewModel);
			Closing += CysavelWindowExtended_Closing;
			Closed += (s, e) => HookViewModel(null);
		}

		protected ViewModelBaseExtendedBase BaseViewModel
		{
			get { return DataContext as ViewModelBaseExtendedBase; }
		}

		private void HookViewModel(ViewModelBaseExtendedBase viewModel)
		{
			if (hookedViewModel != null)
			{
				hookedViewModel.CloseView -= ViewModel_CloseView;
				if (hookedViewModel.MessageBoxViewModel != null)
				{
					hookedViewModel.MessageBoxViewModel.PropertyChanged -= MessageBox_PropertyChanged;
				}
			}
			hookedViewModel = viewModel;
			if (hookedViewModel != null)
			{
				hookedViewModel.CloseView += ViewModel_CloseView;
				if (hookedViewModel.MessageBoxViewModel != null)
				{
					hookedViewModel.MessageBoxViewModel.PropertyChanged += MessageBox_PropertyChanged;
				}
			}
		}

		private void ViewModel_CloseView(object sender, EventArgs e)
		{
			closeConfirmed = true;
			Close();
		}

		private async void CysavelWindowExtended_Closing(object sender, CancelEventArgs e)
		{
			if (closeConfirmed || BaseViewModel == null)
			{
				return;
			}
			// The view model decides: it raises CloseView once changes are saved or dropped.
			e.Cancel = true;
			await BaseViewModel.ViewClosing();
		}

		private void MessageBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var box = (MessageBoxViewModel)sender;
			if (e.PropertyName != nameof(MessageBoxViewModel.IsOpen) || !box.IsOpen)
			{
				return;
			}
			// Shown after the current call returns, so DisplayMessage hands back its task first.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				MessageBoxButton buttons = box.ShowCancel
					? (box.ShowOk ? MessageBoxButton.OKCancel : MessageBoxButton.YesNoCancel)
					: (box.ShowYes || box.ShowNo ? MessageBoxButton.YesNo : MessageBoxButton.OK);
				MessageBoxResult answer = MessageBox.Show(this, box.Message, box.Title ?? Title, buttons);
				switch (answer)
				{
					case MessageBoxResult.Yes: box.Answer(MessageResult.Yes); break;
					case MessageBoxResult.No: box.Answer(MessageResult.No); break;
					case MessageBoxResult.OK: box.Answer(MessageResult.Ok); break;
					default: box.Answer(MessageResult.Cancel); break;
				}
			}));
		}
	}
}
