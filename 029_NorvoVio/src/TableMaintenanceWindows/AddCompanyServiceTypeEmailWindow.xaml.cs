/*
 * Binds to a CompanyServiceTypeViewModel supplied by the caller rather than creating one, and
 * closes when that view model raises CloseAddCompanyServiceTypeEmailWindow. The Closed handler
 * only unhooks that event and clears the DataContext; it does not dispose the view model.
 */
using System;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddCompanyServiceTypeEmailWindow.xaml
    /// </summary>
    public partial class AddCompanyServiceTypeEmailWindow
    {
        public AddCompanyServiceTypeEmailWindow(CompanyServiceTypeViewModel vm)
        {
            InitializeComponent();

            DataContext = vm;
            
            Closed += AddCompanyServiceTypeEmailWindow_Closed;

            // A null view model is accepted: the window then has no DataContext and no close hook
            // from the view model.
            if (vm != null) vm.CloseAddCompanyServiceTypeEmailWindow += vm_CloseAddCompanyServiceTypeEmailWindow;
        }

        private void AddCompanyServiceTypeEmailWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddCompanyServiceTypeEmailWindow_Closed;
            
            if (DataContext != null)
            {
                ((CompanyServiceTypeViewModel) DataContext).CloseAddCompanyServiceTypeEmailWindow -=
                    vm_CloseAddCompanyServiceTypeEmailWindow;
                DataContext = null;
            }
        }

        private void vm_CloseAddCompanyServiceTypeEmailWindow(object sender, EventArgs e)
        {
            Close();
        }
    }
}
