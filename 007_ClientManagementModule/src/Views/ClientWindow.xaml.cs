/*
 * Code-behind for a client window. It reads the base window's BaseViewModel as a ClientViewModel
 * and forwards a client id to load. It also routes Close, Add and Edit button clicks to the view
 * model, passing each button's CommandParameter as an int id.
 */
using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using ClientManagementModule.ViewModels;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// Interaction logic for ClientWindow.xaml
    /// </summary>
    public partial class ClientWindow : CysavelWindowExtended
    {
        /// <summary>
        /// Null when BaseViewModel is unset or of another type, and every call below then does
        /// nothing.
        /// </summary>
        private ClientViewModel ViewModel => BaseViewModel as ClientViewModel;

        public ClientWindow()
        {
            InitializeComponent();
        }

        public void LoadClient(int id)
        {
            ViewModel?.LoadClient(id);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.CommandParameter != null)
            {
                // CommandParameter must hold a boxed int; a value of any other type makes this
                // cast throw.
                int id = (int)button.CommandParameter;
                ViewModel?.Close_Click(id);
            }
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.CommandParameter != null)
            {
                int id = (int)button.CommandParameter;
                ViewModel?.Add_Click(id);
            }
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.CommandParameter != null)
            {
                int id = (int)button.CommandParameter;
                ViewModel?.Edit_Click(id);
            }
        }
    }
}
