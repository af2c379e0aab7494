using System;
using RalreTra.ViewModels;

namespace RalreTra.Help
{
	/// <summary>
	/// The contact form; isStaff sends it on the staff address of the web API.
	/// </summary>
	public partial class ContactUsWindow
	{
		public ContactUsWindow(bool isStaff)
		{
			InitializeComponent();
			var vm = new ContactUsViewModel(isStaff);
			DataContext = vm;
			vm.CloseView += (s, e) => Dispatcher.Invoke(new Action(Close));
			Closed += (s, e) => vm.Dispose();
		}
	}
}
