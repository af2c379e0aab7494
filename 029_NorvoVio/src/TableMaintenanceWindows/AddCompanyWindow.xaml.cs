/*
 * Creates an AddCompanyViewModel for the AgentID given at construction once the window has loaded,
 * and closes the window when it raises CompanyAdded. On Closed, the window unhooks its events,
 * disposes the view model and clears the DataContext.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddCompanyWindow.xaml
    /// </summary>
    public partial class AddCompanyWindow
    {
        /// <summary>
        /// Kept only so that Loaded can pass it to the view model.
        /// </summary>
        private int AgentID;
        private AddCompanyViewModel vm;

        public AddCompanyWindow(int AgentID)
        {
            InitializeComponent();

            this.AgentID = AgentID;

            Loaded += AddCompanyWindow_Loaded;

            Closed += AddCompanyWindow_Closed;
        }

        private void AddCompanyWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= AddCompanyWindow_Loaded;

            Closed -= AddCompanyWindow_Closed;

            // Null when the window closed before Loaded, in which case the cleanup is skipped.
            if (vm != null)
            {
                vm.CompanyAdded -= vm_CompanyAdded;
                vm.Dispose();
                DataContext = null;

                vm = null;
            }
        }

        private void AddCompanyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddCompanyViewModel(AgentID);

            vm.CompanyAdded += vm_CompanyAdded;
            
            DataContext = vm;
        }

        private void vm_CompanyAdded(object sender, EventArgs e)
        {
            Close();
        }
    }
}
