using System.Threading.Tasks;
using FecpakG2DataSync.Helpers;
using RalreTra.ViewModels;

namespace RalreTra.MessageBoxControl.ViewModels
{
	/// <summary>
	/// A message box held by a view model: DisplayMessage opens it and completes once one of its
	/// buttons is chosen. The view that hosts the view model shows it while IsOpen is true.
	/// </summary>
	public class MessageBoxViewModel : PropertyChangedBase
	{
		private TaskCompletionSource<MessageResult> pending;

		public MessageBoxViewModel()
		{
			YesCommand = new RelayCommand(() => Answer(MessageResult.Yes));
			NoCommand = new RelayCommand(() => Answer(MessageResult.No));
			OkCommand = new RelayCommand(() => Answer(MessageResult.Ok));
			CancelCommand = new RelayCommand(() => Answer(MessageResult.Cancel));
		}

		public RelayCommand YesCommand { get; }
		public RelayCommand NoCommand { get; }
		public RelayCommand OkCommand { get; }
		public RelayCommand CancelCommand { get; }

		private string _Message;
		public string Message
		{
			get { return _Message; }
			private set { _Message = value; RaisePropertyChanged(() => Message); }
		}

		private string _Title;
		public string Title
		{
			get { return _Title; }
			private set { _Title = value; RaisePropertyChanged(() => Title); }
		}

		private MessageButton _Buttons;
		public MessageButton Buttons
		{
			get { return _Buttons; }
			private set
			{
				_Buttons = value;
				RaisePropertyChanged(() => Buttons);
				RaisePropertyChanged(() => ShowYes);
				RaisePropertyChanged(() => ShowNo);
				RaisePropertyChanged(() => ShowOk);
				RaisePropertyChanged(() => ShowCancel);
			}
		}

		public bool ShowYes { get { return (Buttons & MessageButton.Yes) != 0; } }
		public bool ShowNo { get { return (Buttons & MessageButton.No) != 0; } }
		public bool ShowOk { get { return (Buttons & MessageButton.Ok) != 0; } }
		public bool ShowCancel { get { return (Buttons & MessageButton.Cancel) != 0; } }

		private bool _IsOpen;
		public bool IsOpen
		{
			get { return _IsOpen; }
			private set { _IsOpen = value; RaisePropertyChanged(() => IsOpen); }
		}

		private MessageResult? _MessageBoxResult;
		/// <summary>
		/// The answer to the last message; null while a message is open.
		/// </summary>
		public MessageResult? MessageBoxResult
		{
			get { return _MessageBoxResult; }
			private set { _MessageBoxResult = value; RaisePropertyChanged(() => MessageBoxResult); }
		}

		public Task<MessageResult> DisplayMessage(string message, MessageButton buttons = MessageButton.Ok)
		{
			return DisplayMessage(message, null, buttons);
		}

		public Task<MessageResult> DisplayMessage(string message, string title, MessageButton buttons = MessageButton.Ok)
		{
			// A message still open is answered with Cancel before the new one replaces it.
			pending?.TrySetResult(MessageResult.Cancel);
			pending = new TaskCompletionSource<MessageResult>();
			MessageBoxResult = null;
			Message = message;
			Title = title;
			Buttons = buttons;
			IsOpen = true;
			return pending.Task;
		}

		/// <summary>
		/// Closes the open message with the given answer; does nothing when none is open.
		/// </summary>
		public void Answer(MessageResult result)
		{
			if (!IsOpen)
			{
				return;
			}
			var task = pending;
			pending = null;
			MessageBoxResult = result;
			IsOpen = false;
			task.TrySetResult(result);
		}
	}
}
