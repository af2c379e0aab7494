/*
 * Binds a new GeneralClientReportViewModel as the window's DataContext and keeps it for the
 * window's life. No view-model event is subscribed here. On Closed, the handler unhooks itself,
 * disposes the view model and clears both DataContext and the field.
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
    /// Sample report across clients.
    /// </summary>
    public partial class GeneralClientReportWindow : CysavelWindow
    {
        private GeneralClientReportViewModel vm;

        public GeneralClientReportWindow()
        {
            InitializeComponent();

            vm = new GeneralClientReportViewModel();
            DataContext = vm;

            Closed += GeneralClientReportWindow_Closed;
        }

        private void GeneralClientReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= GeneralClientReportWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
