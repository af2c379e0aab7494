/*
 * Shows the export view model for one lab ID. The constructor hands the PDF viewer, its container
 * and the browser control to the view model, asks it for that submission's PDF report and binds it
 * as DataContext. When the view model raises Close, the window closes; Closed then detaches the
 * handlers, disposes the view model and drops the binding.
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
    /// Exports the results report of one test submission.
    /// </summary>
    public partial class ExportResultsWindow : CysavelWindow
    {
        private ExportResultsViewModel vm;

        public ExportResultsWindow(int labId)
        {
            InitializeComponent();

            vm = new ExportResultsViewModel();
            // The viewer and browser must be handed over before the report is fetched.
            vm.pdfViewer = PdfViewer;
            vm.pdfContainer = PdfContainer;
            vm.wb = Browser;
            vm.GeneratePDFReport(labId);
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += ExportResultsWindow_Closed;
        }

        private void ExportResultsWindow_Closed(object sender, EventArgs e)
        {
            Closed -= ExportResultsWindow_Closed;

            if (vm != null)
            {
                vm.Close -= vm_Close;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_Close(object sender, EventArgs e)
        {
            // Closing raises Closed, which runs the cleanup above.
            Close();
        }
    }
}
