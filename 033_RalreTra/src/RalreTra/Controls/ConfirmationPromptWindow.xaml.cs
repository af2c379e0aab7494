/*
 * Shows a Yes/No prompt over the active window and returns the answer; each button stores its
 * answer and closes the window, and Show reads that stored answer once ShowDialog returns.
 */
using System.Windows;

namespace RalreTra.Controls
{
	/// <summary>
	/// Modal Yes/No question; closing it any other way answers No.
	/// </summary>
	public partial class ConfirmationPromptWindow
	{
		private MessageBoxResult result = MessageBoxResult.No;

		private ConfirmationPromptWindow(string title, string message)
		{
			InitializeComponent();
			Title = title;
			TxtMessage.Text = message;
			BtnYes.Click += (s, e) => { result = MessageBoxResult.Yes; Close(); };
			BtnNo.Click += (s, e) => { result = MessageBoxResult.No; Close(); };
		}

		public static MessageBoxResult Show(string title, string message)
		{
			// ActiveOwner gives null when no window of the application is active, and the prompt
			// then opens without an owner.
			var window = new ConfirmationPromptWindow(title, message) { Owner = SavePromptWindow.ActiveOwner() };
			window.ShowDialog();
			return window.result;
		}
	}
}
