/*
 * Binds its own MiscMonthlyReportViewModel as the DataContext; RejectedReportWindow builds a
 * separate instance of the same type, and this code-behind does not set the two apart. On Closed,
 * the handler unhooks itself, disposes the view model and nulls both DataContext and the field.
 * The null check keeps a second run from disposing again.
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
    /// Sample counts (usage) for a date range.
    /// </summary>
    public partial class UsageReportWindow : CysavelWindow
    {
        private MiscMonthlyReportViewModel vm;

        public UsageReportWindow()
        {
            InitializeComponent();

            vm = new MiscMonthlyReportViewModel();
            DataContext = vm;

            Closed += UsageReportWindow_Closed;
        }

        private void UsageReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= UsageReportWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
