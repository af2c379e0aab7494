using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.StaffWindows
{
    /// <summary>
    /// Edits one staff member; unsaved changes are offered for saving on close.
    /// </summary>
    public partial class EditStaffWindow : CysavelWindow
    {
        private StaffViewModel vm;

        public EditStaffWindow(int staffId)
        {
            InitializeComponent();

            vm = new StaffViewModel();
            vm.EditStaff(staffId);
            DataContext = vm;

            Closing += EditStaffWindow_Closing;
            Closed += EditStaffWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void EditStaffWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditStaffWindow_Closed(object sender, EventArgs e)
        {
            Closing -= EditStaffWindow_Closing;
            Closed -= EditStaffWindow_Closed;

            if (vm != null)
            {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
    }
}
