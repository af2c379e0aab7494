/*
 * Backs a window for editing the drench agent with the given id. The view model is created at
 * Loaded. A close that starts from the window goes through Closing, which calls the helper and
 * cancels the close when CloseSave returns false. A close requested by the view model through
 * CloseView first detaches that handler, so it skips the save check.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class EditDrenchWindow : CysavelWindow
    {
        /// <summary>
        /// Held only so that Loaded can build the view model.
        /// </summary>
        private int AgentID;
        private DrenchViewModel vm = null;

        public EditDrenchWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;

            this.Loaded += EditDrenchWindow_Loaded;
            this.Closed += EditDrenchWindow_Closed;
            this.Closing += EditDrenchWindow_Closing;
        }

        private void EditDrenchWindow_Closing(object sender, CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // Assumes Loaded has already set vm.
            e.Cancel = !vm.CloseSave();
        }

        private void EditDrenchWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditDrenchWindow_Loaded;
            this.Closed -= EditDrenchWindow_Closed;
            this.Closing -= EditDrenchWindow_Closing;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditDrenchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new DrenchViewModel(AgentID);
            vm.CloseView += vm_CloseView;
            this.DataContext = vm;
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // Without this line, CloseSave would run again during the close and could cancel a
            // close the view model itself asked for.
            this.Closing -= EditDrenchWindow_Closing;
            this.Close();
        }
    }
}
