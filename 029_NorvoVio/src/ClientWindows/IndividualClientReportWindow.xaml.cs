/*
 * Shows one client's report. The client ID goes straight into the view model's constructor, and
 * that view model is bound as DataContext. The view model's CloseView event closes the window; the
 * Closed handler then unhooks CloseView and itself, disposes the view model and clears the
 * binding, so the window and the view model no longer reference each other.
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
    /// Report of one client's samples.
    /// </summary>
    public partial class IndividualClientReportWindow : CysavelWindow
    {
        private IndividualClientReportViewModel vm;

        public IndividualClientReportWindow(int clientId)
        {
            InitializeComponent();

            vm = new IndividualClientReportViewModel(clientId);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += IndividualClientReportWindow_Closed;
        }

        private void IndividualClientReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= IndividualClientReportWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            Close();
        }
    }
}
