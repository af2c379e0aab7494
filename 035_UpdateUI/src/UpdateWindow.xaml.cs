/*
 * Shows update progress at startup and then either lets the program continue or waits for a
 * restart. On load it runs UpdateChecker.UpdateCheck with callbacks that move status and progress
 * onto the UI thread. If nothing was installed, it runs the continue action after a short pause
 * and closes. Otherwise it enables the restart button, which relaunches with the original startup
 * arguments.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace UpdateUI
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private readonly string updatePath;
        private readonly Action continueAction;
        private readonly string clickOnceAppName;
        private readonly StartupEventArgs args;

        public UpdateWindow(string updatePath, Action continueAction, StartupEventArgs args, string clickOnceAppName = null)
        {
            InitializeComponent();
            this.updatePath = updatePath;
            this.continueAction = continueAction;
            this.clickOnceAppName = clickOnceAppName;
            this.args = args;
            Loaded += UpdateWindow_LoadedAsync;
            BtnRestart.Click += BtnRestart_Click;
        }

        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            UpdateChecker.RestartApp(this.args);
        }

        private async void UpdateWindow_LoadedAsync(object sender, RoutedEventArgs e)
        {
            if (!await UpdateChecker.UpdateCheck(updatePath, MessageAction, ProgressAction, clickOnceAppName))
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, ea) =>
                {
                    // The 125 ms pause runs off the UI thread and keeps the last status on screen
                    // for a moment before the window closes.
                    Thread.Sleep(125);
                };
                worker.RunWorkerCompleted += (s, ea) =>
                {
                    // The worker was started on the UI thread, so completion is raised there and
                    // the continue action runs before this window closes.
                    continueAction.Invoke();
                    Close();
                };
                worker.RunWorkerAsync();
            }
            else
            {
                BtnRestart.IsEnabled = true;
            }
        }

        private void ProgressAction(int progress)
        {
            // Invoke waits until the UI thread sets the value, and it works whether the callback
            // comes from a worker thread or from the UI thread.
            this.Dispatcher.Invoke(new Action(() => { PrgProgress.Value = progress; }));
        }

        private void MessageAction(string message)
        {
            this.Dispatcher.Invoke(new Action(() => { TxtMessage.Text = message; }));
        }
    }
}
