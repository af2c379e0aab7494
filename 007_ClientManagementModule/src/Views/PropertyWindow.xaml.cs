/*
 * Code-behind for a property window whose view model is the base window's BaseViewModel read as a
 * PropertyViewModel; it forwards a client id so the view model loads that client's properties, and
 * does nothing when the cast yields null.
 */
using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using ClientManagementModule.ViewModels;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// Interaction logic for PropertyWindow.xaml
    /// </summary>
    public partial class PropertyWindow : CysavelWindowExtended
    {
        private PropertyViewModel ViewModel => BaseViewModel as PropertyViewModel;

        public PropertyWindow()
        {
            InitializeComponent();
        }

        public void LoadPropertiesForClient(int clientId)
        {
            if (ViewModel != null)
            {
                this.ViewModel.LoadPropertiesForClient(clientId);
            }
        }
    }
}
