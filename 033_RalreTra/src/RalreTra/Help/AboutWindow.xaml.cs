using RalreTra.ViewModels;

namespace RalreTra.Help
{
	/// <summary>
	/// Shows the program's version, with a way to contact the lab.
	/// </summary>
	public partial class AboutWindow
	{
		public AboutWindow()
		{
			InitializeComponent();
			var vm = new AboutViewModel();
			DataContext = vm;
			vm.CloseView += (s, e) => Close();
			Closed += (s, e) => vm.Dispose();
		}
	}
}
