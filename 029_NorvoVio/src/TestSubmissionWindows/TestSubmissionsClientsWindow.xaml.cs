/*
 * Builds a TestSubmissionsClientViewModel on load, fills its agent tree with submission counts and
 * binds it as the DataContext. When the view model raises TestSubmissionSelected, an
 * EditTestWindow opens modally for the lab ID carried in the event args. On Closed, the window
 * removes its Loaded and Closed handlers and the selection hook.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for TestSubmissionsClientWindow.xaml
    /// </summary>
    public partial class TestSubmissionsClientsWindow
    {
        /// <summary>
        /// Assigned in Loaded and null until then, which the Closed handler checks for.
        /// </summary>
        private TestSubmissionsClientViewModel vm;

        public TestSubmissionsClientsWindow()
        {
            InitializeComponent();

            Loaded += TestSubmissionsClientsWindow_Loaded;

            Closed += TestSubmissionsClientsWindow_Closed;
        }

        private void TestSubmissionsClientsWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= TestSubmissionsClientsWindow_Loaded;

            Closed -= TestSubmissionsClientsWindow_Closed;
            if (vm != null)
            {
                vm.TestSubmissionSelected -= vm_TestSubmissionSelected;
            }
        }

        private void TestSubmissionsClientsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new TestSubmissionsClientViewModel();
            // The tree is filled before the selection handler is attached and before binding, so
            // the view is bound to an already loaded tree.
            vm.LoadAgentsTreeWithSubmissionCount();
            vm.TestSubmissionSelected += vm_TestSubmissionSelected;

            DataContext = vm;
        }
    
        /// <summary>
        /// A recommendation test submission picked for editing opens in the test editor.
        /// </summary>
        private void vm_TestSubmissionSelected(object sender, NorvoVio.Helpers.TestSubmissionSelectedEventArgs e)
        {
            var editTestWindow = new EditTestWindow(e.LabID);
            // ShowDialog blocks this handler until the edit window closes, so this window opens at
            // most one editor at a time.
            editTestWindow.ShowDialog();
        }
    }
}
