/*
 * Adds a sample type. An AddSampleTypeViewModel created with no arguments is bound, and its
 * SampleTypeAdded event closes the window, which then detaches the handler and disposes the view
 * model.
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
    /// Adds a sample type.
    /// </summary>
    public partial class AddSampleTypeWindow : CysavelWindow
    {
        private AddSampleTypeViewModel vm;

        public AddSampleTypeWindow()
        {
            InitializeComponent();

            vm = new AddSampleTypeViewModel();
            vm.SampleTypeAdded += vm_SampleTypeAdded;
            DataContext = vm;

            Closed += AddSampleTypeWindow_Closed;
        }

        private void AddSampleTypeWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddSampleTypeWindow_Closed;

            // vm is nulled below, so this block runs at most once per window.
            if (vm != null)
            {
                vm.SampleTypeAdded -= vm_SampleTypeAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_SampleTypeAdded(object sender, EventArgs e)
        {
            // The user can also close the window directly; both ways run the same Closed cleanup.
            Close();
        }
    }
}
