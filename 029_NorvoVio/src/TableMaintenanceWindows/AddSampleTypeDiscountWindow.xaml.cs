/*
 * Adds a discount to a sample type. The sample type and agent ID go to a new
 * SampleTypeDiscountViewModel, and the window closes as soon as that view model raises
 * SampleTypeDiscountAdded.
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
    /// Adds a discount to a sample type.
    /// </summary>
    public partial class AddSampleTypeDiscountWindow : CysavelWindow
    {
        private SampleTypeDiscountViewModel vm;

        public AddSampleTypeDiscountWindow(SampleType sampleType, int agentId)
        {
            InitializeComponent();

            vm = new SampleTypeDiscountViewModel(sampleType, agentId);
            // Subscribed before DataContext is set, so the window is listening before any binding
            // can act on the view model.
            vm.SampleTypeDiscountAdded += vm_SampleTypeDiscountAdded;
            DataContext = vm;

            Closed += AddSampleTypeDiscountWindow_Closed;
        }

        private void AddSampleTypeDiscountWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddSampleTypeDiscountWindow_Closed;

            if (vm != null)
            {
                vm.SampleTypeDiscountAdded -= vm_SampleTypeDiscountAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_SampleTypeDiscountAdded(object sender, EventArgs e)
        {
            // No DialogResult is set; the add is reported through the view model's event.
            Close();
        }
    }
}
