using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Override parameters of one device.
    /// </summary>
    public partial class MicroIOverrideWindow : CysavelWindow
    {
        private MicroIOverrideViewModel vm;

        public void LoadOverrideParams(string meldatroSerial)
        {
            vm.LoadOverrideParams(meldatroSerial);
        }

        public MicroIOverrideWindow()
        {
            InitializeComponent();

            vm = new MicroIOverrideViewModel();
            vm.Close += vm_Close;
            DataContext = vm;

            Closing += MicroIOverrideWindow_Closing;
            Closed += MicroIOverrideWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from Closing keeps the window open.
        /// </summary>
        private void MicroIOverrideWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.Closing();
        }

        private void MicroIOverrideWindow_Closed(object sender, EventArgs e)
        {
            Closing -= MicroIOverrideWindow_Closing;
            Closed -= MicroIOverrideWindow_Closed;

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
            // Closing is detached first: the view model asked to close, so no save prompt.
            Closing -= MicroIOverrideWindow_Closing;
            Close();
        }
    }
}
