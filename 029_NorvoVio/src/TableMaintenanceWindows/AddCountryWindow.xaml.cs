/*
 * Code-behind for a window that adds a country through an AddCountryViewModel. Loaded creates the
 * view model, calls LoadNewCountry, hooks CountryAdded and binds the view model as the
 * DataContext. Every close request runs the focused-field commit helper and then CloseSave, and a
 * false result cancels the close. CountryAdded removes that check before closing. Closed detaches
 * the other handlers and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using NotificationMessageModule;
using NorvoVio.Helpers;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddCountryWindow.xaml
    /// </summary>
    public partial class AddCountryWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Set in Loaded and cleared in Closed, so it is null outside that span.
        /// </summary>
        private AddCountryViewModel vm;

        public AddCountryWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddCountryWindow_Loaded);
            this.Closed += new EventHandler(AddCountryWindow_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(AddCountryWindow_Closing);
        }

        void AddCountryWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        void AddCountryWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddCountryWindow_Loaded);
            this.Closed -= new EventHandler(AddCountryWindow_Closed);
            if (vm != null)
            {
                vm.CountryAdded -= new EventHandler(vm_CountryAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;

            }
        }

        void AddCountryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddCountryViewModel();
            vm.LoadNewCountry();
            vm.CountryAdded += new EventHandler(vm_CountryAdded);
            this.DataContext = vm;
        }

        void vm_CountryAdded(object sender, EventArgs e)
        {
            // Removed first so that Close does not call CloseSave again, which could cancel the
            // close that follows a completed add.
            this.Closing -= new System.ComponentModel.CancelEventHandler(AddCountryWindow_Closing);
            this.Close();
        }
    }
}
