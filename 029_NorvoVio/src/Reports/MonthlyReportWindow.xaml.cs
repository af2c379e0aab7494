/*
 * Shows the monthly report, bound to a MonthlyReportViewModel that the window creates in its
 * constructor and disposes on close; nothing is passed in or returned.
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
    /// Monthly report.
    /// </summary>
    public partial class MonthlyReportWindow : CysavelWindow
    {
        private MonthlyReportViewModel vm;

        public MonthlyReportWindow()
        {
            InitializeComponent();

            vm = new MonthlyReportViewModel();
            DataContext = vm;

            Closed += MonthlyReportWindow_Closed;
        }

        private void MonthlyReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= MonthlyReportWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
