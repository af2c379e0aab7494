using System.Net;

namespace RalreTra.Controls
{
	/// <summary>
	/// Shows the progress of a web transfer; Cancel stops the transfer. The caller closes the
	/// window when the transfer completes.
	/// </summary>
	public partial class ProgressWindow
	{
		public ProgressWindow(WebClient webClient)
		{
			InitializeComponent();
			BtnCancel.Click += (s, e) => webClient?.CancelAsync();
		}

		public string Status
		{
			get { return TxtStatus.Text; }
			set { TxtStatus.Text = value; Title = value; }
		}

		public double Progress
		{
			get { return PrgProgress.Value; }
			set { PrgProgress.Value = value; }
		}

		public string Transfered
		{
			get { return RunTransfered.Text; }
			set { RunTransfered.Text = value; }
		}

		public string Total
		{
			get { return RunTotal.Text; }
			set { RunTotal.Text = value; }
		}
	}
}
