using System.ComponentModel;
using System.Windows;

namespace RalreTra.Controls
{
	/// <summary>
	/// Modal two-answer prompt: the first answer gives Yes, the second No, Cancel gives Cancel.
	/// </summary>
	public partial class SavePromptWindow
	{
		private readonly bool closePromptOnDecision;
		private readonly bool cancelEnabled;

		public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

		private SavePromptWindow(string message, string answer1, string answer2, string caption, bool closePromptOnDecision, bool cancelEnabled)
		{
			InitializeComponent();
			this.closePromptOnDecision = closePromptOnDecision;
			this.cancelEnabled = cancelEnabled;
			Title = caption;
			TxtMessage.Text = message;
			BtnAnswer1.Content = answer1;
			BtnAnswer2.Content = answer2;
			BtnCancel.Visibility = cancelEnabled ? Visibility.Visible : Visibility.Collapsed;
			BtnAnswer1.Click += (s, e) => Decide(MessageBoxResult.Yes);
			BtnAnswer2.Click += (s, e) => Decide(MessageBoxResult.No);
			BtnCancel.Click += (s, e) => Decide(MessageBoxResult.Cancel);
			Closing += SavePromptWindow_Closing;
		}

		/// <summary>
		/// Shows the prompt over the active window and returns the answer. With cancelEnabled a
		/// Cancel button is shown and closing the prompt counts as Cancel. Without
		/// closePromptOnDecision the prompt can only be left through one of its answers.
		/// </summary>
		public static MessageBoxResult Show(string message, string answer1, string answer2, string caption,
			bool closePromptOnDecision = false, bool cancelEnabled = false)
		{
			var window = new SavePromptWindow(message, answer1, answer2, caption, closePromptOnDecision, cancelEnabled);
			window.Owner = ActiveOwner();
			window.ShowDialog();
			return window.Result;
		}

		private void Decide(MessageBoxResult result)
		{
			Result = result;
			Close();
		}

		private void SavePromptWindow_Closing(object sender, CancelEventArgs e)
		{
			if (Result != MessageBoxResult.None)
			{
				return;
			}
			if (cancelEnabled)
			{
				Result = MessageBoxResult.Cancel;
			}
			else if (closePromptOnDecision)
			{
				Result = MessageBoxResult.No;
			}
			else
			{
				e.Cancel = true;
			}
		}

		internal static Window ActiveOwner()
		{
			if (Application.Current == null)
			{
				return null;
			}
			foreach (Window w in Application.Current.Windows)
			{
				if (w.IsActive)
				{
					return w;
				}
			}
			return null;
		}
	}
}
