/*
 * Backs a window that lists samples for one individual, identified by the name given to the
 * constructor. The view model is created from that name at Loaded and closes the window through
 * CloseView. Closed removes the handlers and tears the view model down.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class BSRIndividualSampleListWindow : CysavelWindow
    {
        /// <summary>
        /// Held until Loaded, where it is the only input to the view model.
        /// </summary>
        private string IndividualName;
        private BSRIndividualSampleListViewModel vm = null;

        public BSRIndividualSampleListWindow(string individualName)
        {
            InitializeComponent();
            IndividualName = individualName;

            this.Closed += BSRIndividualSampleListWindow_Closed;
            this.Loaded += BSRIndividualSampleListWindow_Loaded;
        }

        private void BSRIndividualSampleListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new BSRIndividualSampleListViewModel(IndividualName);
            vm.CloseView += vm_CloseView;
            this.DataContext = vm;
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            this.Close();
        }

        private void BSRIndividualSampleListWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= BSRIndividualSampleListWindow_Closed;
            this.Loaded -= BSRIndividualSampleListWindow_Loaded;

            // vm is null if the window closes before Loaded has run.
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                // The binding is cleared before the view model is disposed.
                this.DataContext = null;
                vm.Dispose();
                vm = null;
            }
        }
    }
}
