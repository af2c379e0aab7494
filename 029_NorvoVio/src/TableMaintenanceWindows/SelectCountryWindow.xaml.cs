using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Choose a country. Returns true with CountryId.
    /// </summary>
    public partial class SelectCountryWindow : CysavelWindow
    {
        private SelectCountryViewModel vm;

        /// <summary>
        /// The chosen country; set only when one is selected, before the dialog returns true.
        /// </summary>
        public int CountryId { get; private set; }

        public SelectCountryWindow()
        {
            InitializeComponent();

            vm = new SelectCountryViewModel();
            vm.CountrySelected += vm_CountrySelected;
            DataContext = vm;

            Closed += SelectCountryWindow_Closed;
        }

        private void SelectCountryWindow_Closed(object sender, EventArgs e)
        {
            Closed -= SelectCountryWindow_Closed;

            if (vm != null)
            {
                vm.CountrySelected -= vm_CountrySelected;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CountrySelected(object sender, CountrySelectedEventArgs e)
        {
            CountryId = e.CountryId;
            DialogResult = true;
        }
    }
}
