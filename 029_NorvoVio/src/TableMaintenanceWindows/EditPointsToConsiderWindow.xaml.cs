/*
 * Runs a points-to-consider editing screen for one lab id. The id given to the constructor is kept
 * until Loaded, where it is passed to a new PointToConsiderViewModel that becomes the data
 * context. A close by the user commits the focused field and is cancelled when CloseSave returns
 * false. The view model's CloseView event closes the window without that check. After Closed, the
 * handlers are removed and the view model is disposed.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Helpers;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditPointsToConsiderWindow.xaml
    /// </summary>
    public partial class EditPointsToConsiderWindow : CysavelWindow
    {
        /// <summary>
        /// Set once in the constructor and read only when the view model is built on load.
        /// </summary>
        private int labId;
        private PointToConsiderViewModel vm = null;

        public EditPointsToConsiderWindow(int labId)
        {
            this.InitializeComponent();
            this.labId = labId;
            this.Loaded += EditPointsToConsiderWindow_Loaded;
            this.Closed += EditPointsToConsiderWindow_Closed;
            this.Closing += EditPointsToConsiderWindow_Closing;
        }

        private void EditPointsToConsiderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditPointsToConsiderWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditPointsToConsiderWindow_Loaded;
            this.Closed -= EditPointsToConsiderWindow_Closed;
            this.Closing -= EditPointsToConsiderWindow_Closing;
            // vm is still null if the window closes before Loaded, so this check skips cleanup
            // that has nothing to release.
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditPointsToConsiderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new PointToConsiderViewModel(labId);
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditPointsToConsiderWindow_Closing;
            this.Close();
        }
    }

}
