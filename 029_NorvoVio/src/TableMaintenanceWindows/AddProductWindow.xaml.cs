/*
 * Code-behind for a window that adds a product. Loaded creates an AddProductViewModel, hooks
 * ProductAdded and binds the view model as the DataContext. ProductAdded closes the window, and
 * Closed detaches the handlers, disposes the view model and clears the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddProductWindow.xaml
    /// </summary>
    public partial class AddProductWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Exists only from Loaded until Closed and is null outside that span.
        /// </summary>
        private AddProductViewModel vm;

        public AddProductWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddProductWindow_Loaded);
            this.Closed += new EventHandler(AddProductWindow_Closed);
        }

        void AddProductWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddProductWindow_Loaded);
            this.Closed -= new EventHandler(AddProductWindow_Closed);
            if (vm != null)
            {
                // Detached before Dispose, so no event raised during or after disposal reaches
                // this closed window.
                vm.ProductAdded -= new EventHandler(vm_ProductAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        void AddProductWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddProductViewModel();
            vm.ProductAdded += new EventHandler(vm_ProductAdded);
            this.DataContext = vm;
        }

        void vm_ProductAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
