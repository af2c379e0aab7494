/*
 * Code-behind for a window that reads the base window's BaseViewModel as a
 * SubscriptionTypeParameterViewModel and forwards a subscription type id so that view model loads
 * its parameters.
 */
using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using ClientManagementModule.ViewModels;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// Interaction logic for SubscriptionTypeParameterWindow.xaml
    /// </summary>
    public partial class SubscriptionTypeParameterWindow : CysavelWindowExtended
    {
        private SubscriptionTypeParameterViewModel ViewModel => BaseViewModel as SubscriptionTypeParameterViewModel;

        public SubscriptionTypeParameterWindow()
        {
            InitializeComponent();
        }

        public void LoadParameters(int subscriptionTypeId)
        {
            // Skipped when BaseViewModel is unset or of another type.
            if (ViewModel != null)
            {
                this.ViewModel.LoadParameters(subscriptionTypeId);
            }
        }
    }
}
