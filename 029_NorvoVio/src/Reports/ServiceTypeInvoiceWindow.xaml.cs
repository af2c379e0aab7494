/*
 * Shows invoices per service type through a ServiceTypeInvoiceViewModel owned by this window:
 * created with no arguments in the constructor, bound as DataContext and disposed after close.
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
    /// Invoices per service type.
    /// </summary>
    public partial class ServiceTypeInvoiceWindow : CysavelWindow
    {
        private ServiceTypeInvoiceViewModel vm;

        public ServiceTypeInvoiceWindow()
        {
            InitializeComponent();

            vm = new ServiceTypeInvoiceViewModel();
            DataContext = vm;

            Closed += ServiceTypeInvoiceWindow_Closed;
        }

        private void ServiceTypeInvoiceWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ServiceTypeInvoiceWindow_Closed;

            // vm is nulled once it is disposed, so a repeat of this handler skips the cleanup.
            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
