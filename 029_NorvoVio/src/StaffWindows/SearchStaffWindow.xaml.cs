using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.StaffWindows
{
    /// <summary>
    /// Search for a staff member. A pick sets StaffId and StaffEmail and returns true.
    /// </summary>
    public partial class SearchStaffWindow : CysavelWindow
    {
        private SearchStaffViewModel vm;

        /// <summary>
        /// The picked staff member; set only when one is selected, before the dialog returns true.
        /// </summary>
        public int StaffId { get; private set; }

        public string StaffEmail { get; private set; }

        public SearchStaffWindow()
        {
            InitializeComponent();

            vm = new SearchStaffViewModel();
            vm.StaffSelected += vm_StaffSelected;
            vm.Close += vm_Close;
            DataContext = vm;

            Closed += SearchStaffWindow_Closed;
        }

        private void SearchStaffWindow_Closed(object sender, EventArgs e)
        {
            Closed -= SearchStaffWindow_Closed;

            if (vm != null)
            {
                vm.StaffSelected -= vm_StaffSelected;
                vm.Close -= vm_Close;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_StaffSelected(object sender, StaffSelectedEventArgs e)
        {
            StaffId = e.StaffId;
            StaffEmail = e.StaffEmail;
            DialogResult = true;
        }

        private void vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
