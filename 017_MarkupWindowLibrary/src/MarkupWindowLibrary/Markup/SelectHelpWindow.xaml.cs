/*
 * Hosts the help chooser and keeps at most one instance through GetCurrentHelpWindow, which reuses
 * the static window until it closes. Each load sets a fresh SelectHelpViewModel as DataContext,
 * which starts fetching topics. Closing tells that view model to close any video or PDF windows it
 * opened.
 */
using MarkupWindowLibrary.ViewModels;
using System.ComponentModel;
using System.Windows;
using RalreTra.Controls;

namespace MarkupWindowLibrary.Markup
{
    /// <summary>
    /// Interaction logic for SelectHelpWindow.xaml
    /// </summary>
    public partial class SelectHelpWindow : CysavelWindow
    {
        private static SelectHelpWindow openHelpWindow;

        public SelectHelpViewModel ViewModel
        {
            get { return DataContext as SelectHelpViewModel; }
            set { DataContext = value; }
        }

        public SelectHelpWindow()
        {
            InitializeComponent();
            this.Loaded += SelectHelpWindow_Loaded;
            this.Closing += SelectHelpWindow_Closing;
        }

        private void SelectHelpWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel = new SelectHelpViewModel();
        }

        private void SelectHelpWindow_Closing(object sender, CancelEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.HelpClosing();
        }

        public static SelectHelpWindow GetCurrentHelpWindow()
        {
            if (openHelpWindow == null)
            {
                openHelpWindow = new SelectHelpWindow();
                // Clearing on Closed makes the next call build a new window, since a closed WPF
                // window cannot be shown again.
                openHelpWindow.Closed += (a, d) => openHelpWindow = null;
            }

            return openHelpWindow;
        }
    }
}
