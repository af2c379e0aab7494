/*
 * Displays the report of samples across staff, bound to a GeneralStaffReportViewModel that the
 * window constructs and disposes when it closes.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.StaffWindows
{
    /// <summary>
    /// Sample report across staff.
    /// </summary>
    public partial class GeneralStaffReportWindow : CysavelWindow
    {
        private GeneralStaffReportViewModel vm;

        public GeneralStaffReportWindow()
        {
            InitializeComponent();

            vm = new GeneralStaffReportViewModel();
            DataContext = vm;

            Closed += GeneralStaffReportWindow_Closed;
        }

        private void GeneralStaffReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= GeneralStaffReportWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                // DataContext is cleared before vm is dropped, so no binding is left pointing at
                // the disposed view model.
                DataContext = null;
                vm = null;
            }
        }
    }
}
