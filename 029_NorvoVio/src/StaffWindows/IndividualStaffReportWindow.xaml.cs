/*
 * Displays one staff member's sample report. The staff ID given to the constructor goes straight
 * into a new IndividualStaffReportViewModel, which becomes the DataContext and is disposed after
 * close.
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
    /// Report of one staff member's samples.
    /// </summary>
    public partial class IndividualStaffReportWindow : CysavelWindow
    {
        private IndividualStaffReportViewModel vm;

        public IndividualStaffReportWindow(int staffId)
        {
            InitializeComponent();

            // staffId is not checked here; it is handed on as given.
            vm = new IndividualStaffReportViewModel(staffId);
            DataContext = vm;

            Closed += IndividualStaffReportWindow_Closed;
        }

        private void IndividualStaffReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= IndividualStaffReportWindow_Closed;

            // Skipped once vm has been cleared.
            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
