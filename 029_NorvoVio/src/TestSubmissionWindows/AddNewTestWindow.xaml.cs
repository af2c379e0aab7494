/*
 * Backs a window for creating a test submission for a client. The view model is built, started
 * with NewTestSubmission(clientId) and subscribed in the constructor, but it is bound only at
 * Loaded. Either TestSubmissionAdded or TestSubmissionResultsSent closes the window. No Closing
 * handler is attached, so no save check can stop a close. Closed undoes every subscription and
 * disposes the view model.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class AddNewTestWindow : CysavelWindow
    {
        private TestSubmissionViewModel vm;

        public AddNewTestWindow(int clientId)
        {
            InitializeComponent();

            vm = new TestSubmissionViewModel();
            vm.NewTestSubmission(clientId);
            // These subscriptions exist from construction, so the events reach the window even
            // before it is bound.
            vm.TestSubmissionAdded += vm_TestSubmissionAdded;
            vm.TestSubmissionResultsSent += vm_TestSubmissionResultsSent;
            this.Loaded += AddNewTestWindow_Loaded;
            this.Closed += AddNewTestWindow_Closed;

        }

        
        private void AddNewTestWindow_Loaded(object sender, RoutedEventArgs e)
        {   
            this.DataContext = vm;            
        }


        private void AddNewTestWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= AddNewTestWindow_Loaded;
            this.Closed -= AddNewTestWindow_Closed;

            if (vm != null)
            {
                vm.TestSubmissionAdded -= vm_TestSubmissionAdded;
                vm.TestSubmissionResultsSent -= vm_TestSubmissionResultsSent;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        /// <summary>
        /// Both view model events end the same way, with a plain close and no DialogResult set.
        /// </summary>
        private void vm_TestSubmissionAdded(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vm_TestSubmissionResultsSent(object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
