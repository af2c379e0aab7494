/*
 * Adds a rate to a sample type in the same way as the discount window. A SampleTypeRateViewModel
 * is built from the sample type and agent ID, and the window closes on SampleTypeRateAdded.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Adds a rate to a sample type.
    /// </summary>
    public partial class AddSampleTypeRateWindow : CysavelWindow
    {
        private SampleTypeRateViewModel vm;

        public AddSampleTypeRateWindow(SampleType sampleType, int agentId)
        {
            InitializeComponent();

            vm = new SampleTypeRateViewModel(sampleType, agentId);
            vm.SampleTypeRateAdded += vm_SampleTypeRateAdded;
            DataContext = vm;

            Closed += AddSampleTypeRateWindow_Closed;
        }

        private void AddSampleTypeRateWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddSampleTypeRateWindow_Closed;

            if (vm != null)
            {
                // Unsubscribe, dispose, then clear DataContext: the view model is cut off from the
                // window before it is released.
                vm.SampleTypeRateAdded -= vm_SampleTypeRateAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_SampleTypeRateAdded(object sender, EventArgs e)
        {
            // Closing here triggers the cleanup in the Closed handler.
            Close();
        }
    }
}
