using ClientManagementModule.ViewModels;
using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// The client management control panel: opens the subscription type, client type, contact,
    /// property and client windows through ControlPanelViewModel (from the view model locator).
    /// </summary>
    public partial class ControlPanelWindow : CysavelWindow
    {
        public ControlPanelWindow()
        {
            InitializeComponent();

            var viewModel = DataContext as ControlPanelViewModel;
            if (viewModel != null)
            {
                viewModel.CloseView += (s, e) => Close();
            }
        }
    }
}
