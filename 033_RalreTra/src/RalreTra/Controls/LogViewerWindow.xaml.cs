using RalreTra.ViewModels;

namespace RalreTra.Controls
{
	/// <summary>
	/// Pages through the logs a lab web API address returns and shows the one selected.
	/// </summary>
	public partial class LogViewerWindow
	{
		private readonly LogViewerViewModel vm = new LogViewerViewModel();

		public LogViewerWindow()
		{
			InitializeComponent();
			DataContext = vm;
			BtnClose.Click += (s, e) => Close();
			Closed += (s, e) => vm.Dispose();
		}

		/// <summary>
		/// url is relative to the web API and holds {0} for the page number and {1} for the page
		/// size, e.g. "/api/ErrorLog/ReturnErrorLogsNoUser/?pageNumber={0}&amp;pageSize={1}".
		/// </summary>
		public void LoadLogs(string url)
		{
			vm.LoadLogs(url);
		}
	}
}
