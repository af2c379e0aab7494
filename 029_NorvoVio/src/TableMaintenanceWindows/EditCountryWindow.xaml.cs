/*
 * Edits country data through a CountryViewModel that is created on Loaded, subscribed for
 * CloseView and bound as DataContext. Closing commits the focused field and then lets CloseSave
 * allow or cancel the close. A CloseView request closes the window without that check, and Closed
 * releases the handlers and the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditCountryWindow.xaml
    /// </summary>
    public partial class EditCountryWindow : RalreTra.Controls.CysavelWindow
    {
        private CountryViewModel vm;

        public EditCountryWindow()
        {
            InitializeComponent();
            Loaded += EditCountryWindow_Loaded;
            Closed += EditCountryWindow_Closed;
            Closing += EditCountryWindow_Closing;
        }

        private void EditCountryWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            // CloseSave's result is inverted into e.Cancel, so returning false leaves the window
            // open with the edits still in place.
            e.Cancel = !vm.CloseSave();
        }

        private void EditCountryWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditCountryWindow_Loaded;
            Closed -= EditCountryWindow_Closed;
            Closing -= EditCountryWindow_Closing;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditCountryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new CountryViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // The Closing handler is removed before Close() so that the close requested by the
            // view model does not call CloseSave again.
            Closing -= EditCountryWindow_Closing;
            this.Close();
        }
    }
}
