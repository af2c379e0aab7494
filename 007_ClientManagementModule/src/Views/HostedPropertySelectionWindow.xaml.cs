/*
 * Code-behind for a hosted property selection dialog that reads its view model from DataContext
 * and hands it the caller's list through OutputItems. On CloseView it copies the view model's
 * Status into DialogResult before closing.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ClientManagementModule.ViewModels;
using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// Interaction logic for HostedPropertySelectionWindow.xaml
    /// </summary>
    public partial class HostedPropertySelectionWindow : CysavelWindow
    {
        public HostedPropertySelectionWindow()
        {
            InitializeComponent();
            SetCloseEvent();
        }

        private void SetCloseEvent()
        {
            // The handler uses this local copy, so it keeps the view model present at construction
            // even if DataContext changes later.
            var viewmodel = ViewModel;
            if (viewmodel != null)
            {
                viewmodel.CloseView += (s, e) =>
                   {
                        DialogResult = viewmodel.Status;
                        Close();
                    };
            }
        }

        private HostedPropertySelectionViewModel ViewModel => DataContext as HostedPropertySelectionViewModel;

        public void SetOutputList(List<string> list)
        {
            if (ViewModel != null)
                ViewModel.OutputItems = list;
        }
    }
}
