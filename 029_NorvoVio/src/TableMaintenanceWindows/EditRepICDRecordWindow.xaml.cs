/*
 * Runs an ICD record editing screen for one rep id. On Loaded it builds a RepICDRecordViewModel
 * from that id and binds it. After Closed it unhooks its handlers, disposes the view model and
 * clears the data context. It has no Closing handler, so the view model never holds a close back.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    public partial class EditRepICDRecordWindow : CysavelWindow
    {
        private RepICDRecordViewModel vm = null;

        /// <summary>
        /// Passed to the view model when the window loads.
        /// </summary>
        private int RepId;

        public EditRepICDRecordWindow(int RepId)
        {
            this.InitializeComponent();
            this.RepId = RepId;
            this.Loaded += EditRepICDRecordWindow_Loaded;
            this.Closed += EditRepICDRecordWindow_Closed;
        }

        private void EditRepICDRecordWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditRepICDRecordWindow_Loaded;
            this.Closed -= EditRepICDRecordWindow_Closed;
            if (vm != null)
            {
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditRepICDRecordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new RepICDRecordViewModel(RepId);
            this.DataContext = vm;
        }


    }

}
