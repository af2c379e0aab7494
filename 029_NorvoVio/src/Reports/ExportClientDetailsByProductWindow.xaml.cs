/*
 * Hosts the client-details-by-product export. The window creates its own
 * ExportClientDetailsViewModel, binds to it and disposes it once the window has closed.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.Reports
{
    /// <summary>
    /// Exports client details by product.
    /// </summary>
    public partial class ExportClientDetailsByProductWindow : CysavelWindow
    {
        private ExportClientDetailsViewModel vm;

        public ExportClientDetailsByProductWindow()
        {
            InitializeComponent();

            vm = new ExportClientDetailsViewModel();
            DataContext = vm;

            Closed += ExportClientDetailsByProductWindow_Closed;
        }

        private void ExportClientDetailsByProductWindow_Closed(object sender, EventArgs e)
        {
            // The handler detaches itself, so the closed window keeps no subscription.
            Closed -= ExportClientDetailsByProductWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                // Bindings lose their source before the view model is released.
                DataContext = null;
                vm = null;
            }
        }
    }
}
