/*
 * Edits generic points to consider for the agent ID passed to the constructor. A
 * GenericPointToConsiderViewModel for that ID is created on Loaded, hooked to CloseView and set as
 * DataContext. When the user closes the window, the focused field is committed and CloseSave
 * decides whether the close goes ahead. A CloseView request skips that decision, and Closed
 * unhooks the handlers and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditGenericPointsToConsiderWindow.xaml
    /// </summary>
    public partial class EditGenericPointsToConsiderWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// This field holds the constructor argument until Loaded, where it is used to create the
        /// view model.
        /// </summary>
        private readonly int AgentID;

        private GenericPointToConsiderViewModel vm;

        public EditGenericPointsToConsiderWindow(int AgentID)
        {
            InitializeComponent();

            this.AgentID = AgentID;

            Loaded += EditGenericPointsToConsiderWindow_Loaded;
            Closed += EditGenericPointsToConsiderWindow_Closed;
            Closing += EditGenericPointsToConsiderWindow_Closing;
        }

        private void EditGenericPointsToConsiderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            // When CloseSave returns false, e.Cancel becomes true and the window stays open.
            e.Cancel = !vm.CloseSave();
        }

        private void EditGenericPointsToConsiderWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditGenericPointsToConsiderWindow_Loaded;
            Closed -= EditGenericPointsToConsiderWindow_Closed;
            Closing -= EditGenericPointsToConsiderWindow_Closing;

            if (vm != null)
            {
                // The CloseView subscription is removed before Dispose, then DataContext and vm
                // are cleared, so the window keeps no link to the disposed view model.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditGenericPointsToConsiderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new GenericPointToConsiderViewModel(AgentID);
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Without removing Closing first, Close() would raise Closing and call CloseSave a
            // second time.
            Closing -= EditGenericPointsToConsiderWindow_Closing;
            this.Close();
        }
    }
}
