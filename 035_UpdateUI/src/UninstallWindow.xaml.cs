/*
 * Shows a window with the application's name and support buttons, and runs the uninstall for the
 * given update location the first time the window starts to close. The close button only calls
 * Close, so leaving the window by the button or any other way goes through the closing handler,
 * which uninstalls and then detaches itself.
 */
using System;
using System.Windows;
using ObvoTia.Controls;

namespace UpdateUI
{
    /// <summary>
    /// Interaction logic for UninstallWindow.xaml
    /// </summary>
    public partial class UninstallWindow : CysavelWindow
    {
        string updatePath;
        string appName;
        public UninstallWindow(string updatePath, string appName)
        {
            InitializeComponent();
            this.updatePath = updatePath;
            this.appName = appName;
            SoftwareName.Text = appName;
            BtnClose.Click += BtnClose_Click;
            Closed += UninstallWindow_Closed;
            BtnEmail.Click += BtnEmail_Click;
            BtnPortal.Click += BtnPortal_Click;
            Closing += UninstallWindow_Closing;
        }

        private void UninstallWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing waits here until the uninstall returns. Removing the handler afterwards
            // stops a later close attempt from running it again.
            UpdateChecker.Uninstall(this.updatePath);
            Closing -= UninstallWindow_Closing;
        }

        private void BtnPortal_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://online.portal.example");
        }

        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("mailto:support@vendor.example");
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UninstallWindow_Closed(object sender, EventArgs e)
        {

        }
    }
}
