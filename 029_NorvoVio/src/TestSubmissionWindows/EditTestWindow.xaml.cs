/*
 * Backs a window for editing a test submission. The submission for labId is loaded into the view
 * model in the constructor, while the event subscriptions and binding wait for Loaded. There are
 * two ways to close. The view model's Close event goes through Closing, where CloseSave can cancel
 * it. TestSubmissionResultsSent bypasses that check and reports success through DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class EditTestWindow : CysavelWindow
    {        
        private TestSubmissionViewModel vm;        
        

        public EditTestWindow(int labId)
        {
            InitializeComponent();

            vm = new TestSubmissionViewModel();
            // Runs before the window is shown, so the data is in place when Loaded binds it.
            vm.EditTestSubmission(labId);

            this.Loaded += EditTestWindow_Loaded;
            this.Closing += EditTestWindow_Closing;
            this.Closed += EditTestWindow_Closed;
        }

        private void EditTestWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm.TestSubmissionResultsSent += vm_TestSubmissionResultsSent;
            vm.Close += vm_Close;
            this.DataContext = vm;            
        }

        private void vm_Close(object sender, EventArgs e)
        {
            // This close passes through Closing, so CloseSave may still cancel it.
            this.Close();
        }

        private void EditTestWindow_Closing(object sender, CancelEventArgs e)
        {
            // Unlike the other edit windows, no focused field is committed before this check.
            e.Cancel = !vm.CloseSave();
        }

        private void EditTestWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditTestWindow_Loaded;
            this.Closed -= EditTestWindow_Closed;
            this.Closing -= EditTestWindow_Closing;

            if(vm != null)
            {
                vm.TestSubmissionResultsSent -= vm_TestSubmissionResultsSent;
                vm.Close -= vm_Close;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void vm_TestSubmissionResultsSent(object sender, EventArgs e)
        {
            // Detached so that CloseSave cannot cancel the close after results are sent.
            this.Closing -= EditTestWindow_Closing;            
            // In WPF this requires the window to have been opened with ShowDialog, which then
            // returns true to the caller.
            this.DialogResult = true;
            this.Close();
        }
    }
}
