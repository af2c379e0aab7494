/*
 * Binds a new MiscMonthlyReportViewModel as the DataContext; UsageReportWindow uses the same
 * view-model type. No view-model event is subscribed, so the Closed handler only unhooks itself,
 * disposes the view model and clears DataContext and the field.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ClientWindows
{
    /// <summary>
    /// Rejected samples for a date range.
    /// </summary>
    public partial class RejectedReportWindow : CysavelWindow
    {
        private MiscMonthlyReportViewModel vm;

        public RejectedReportWindow()
        {
            InitializeComponent();

            vm = new MiscMonthlyReportViewModel();
            DataContext = vm;

            Closed += RejectedReportWindow_Closed;
        }

        private void RejectedReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= RejectedReportWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
