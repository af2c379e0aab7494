/*
 * Shows the company products for one agent. The agent ID is stored until Loaded, which builds a
 * view model for it and binds it. No Closing handler exists, so the window closes without a commit
 * or save step. On Closed the view model is disposed and unbound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditCompanyProductWindow.xaml
    /// </summary>
    public partial class EditCompanyProductWindow : RalreTra.Controls.CysavelWindow
    {
        private CompanyProductViewModel vm;
        private int AgentID;

        public EditCompanyProductWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            Loaded += EditCompanyProductWindow_Loaded;
            Closed += EditCompanyProductWindow_Closed;
        }

        void EditCompanyProductWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditCompanyProductWindow_Loaded;
            Closed -= EditCompanyProductWindow_Closed;

            // This check covers the case where the window closes before Loaded has created the
            // view model.
            if (vm != null) {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditCompanyProductWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new CompanyProductViewModel(AgentID);
            DataContext = vm;
        }

    }
}
