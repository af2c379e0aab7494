/*
 * Edits ICD parameter data through an ICDParametersViewModel. The view model is created on Loaded,
 * subscribed for CloseView and bound as DataContext. A user-started close commits the focused
 * field and is cancelled if CloseSave returns false. A CloseView request closes the window with
 * that check detached, and Closed unhooks the handlers and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditICDParametersWindow.xaml
    /// </summary>
    public partial class EditICDParametersWindow : RalreTra.Controls.CysavelWindow
    {
        private ICDParametersViewModel vm;

        public EditICDParametersWindow()
        {
            InitializeComponent();
            Loaded += EditICDParametersWindow_Loaded;
            Closed += EditICDParametersWindow_Closed;
            Closing += EditICDParametersWindow_Closing;
        }

        private void EditICDParametersWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The pending edit in the focused control is committed first so that CloseSave sees
            // the latest value.
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditICDParametersWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditICDParametersWindow_Loaded;
            Closed -= EditICDParametersWindow_Closed;
            Closing -= EditICDParametersWindow_Closing;

            // This block runs only if Loaded created a view model. It unsubscribes from CloseView,
            // disposes the view model and clears DataContext in that order.
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditICDParametersWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ICDParametersViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Removing the Closing handler makes the following Close() bypass CloseSave.
            Closing -= EditICDParametersWindow_Closing;
            this.Close();
        }
    }
}
