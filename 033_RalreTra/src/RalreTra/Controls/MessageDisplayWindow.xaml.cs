namespace RalreTra.Controls
{
	/// <summary>
	/// Shows a (possibly long) message that can be read and copied, with an OK button.
	/// </summary>
	public partial class MessageDisplayWindow
	{
		public MessageDisplayWindow(string title, string message)
		{
			InitializeComponent();
			Title = title;
			TxtMessage.Text = message;
			BtnOk.Click += (s, e) => Close();
		}

		/// <summary>
		/// Shows the message modally with no title.
		/// </summary>
		public static bool? ShowDialog(string message)
		{
			var window = new MessageDisplayWindow(string.Empty, message) { Owner = SavePromptWindow.ActiveOwner() };
			return window.ShowDialog();
		}
	}
}
