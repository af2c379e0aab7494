/*
 * Shows the email view model for one lab ID. The constructor hands the PDF viewer and its
 * container to the view model, starts the email for that submission and binds the view model as
 * DataContext. When the view model raises Close, the window closes; Closed then detaches both
 * handlers, disposes the view model and clears the binding.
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
    /// Emails the results of one test submission.
    /// </summary>
    public partial class EmailResultsWindow : CysavelWindow
    {
        private EmailResultsViewModel vm;

        public EmailResultsWindow(int labId)
        {
            InitializeComponent();

            vm = new EmailResultsViewModel();
            // The viewer must be handed over before the report is fetched.
            vm.pdfViewer = PdfViewer;
            vm.pdfContainer = PdfContainer;
            vm.GenerateEmail(labId);
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += EmailResultsWindow_Closed;
        }

        private void EmailResultsWindow_Closed(object sender, EventArgs e)
        {
            Closed -= EmailResultsWindow_Closed;

            // The null check lets the cleanup run only once, since vm is set to null at the end.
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
            Close();
        }
    }
}
