/*
 * Code-behind for a service type selection dialog backed by an ItemSelectionViewModel from
 * DataContext. The caller's list becomes OutputItems, and CloseView sets DialogResult from the
 * view model's Status and closes. Each layout pass sizes all grid columns from the longest
 * selected text.
 */
using ClientManagementModule.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// Interaction logic for ServiceTypeSelectionWindow.xaml
    /// </summary>
    public partial class ServiceTypeSelectionWindow : CysavelWindow
    {
        public ServiceTypeSelectionWindow()
        {
            InitializeComponent();
            SetCloseEvent();
        }
        private void SetCloseEvent()
        {
            var viewmodel = ViewModel;
            if (viewmodel != null)
            {
                viewmodel.CloseView += (s, e) =>
                {
                    // Uses the view model captured at construction, not the current DataContext.
                    DialogResult = viewmodel.Status;
                    Close();
                };
            }
        }

        private ItemSelectionViewModel ViewModel => DataContext as ItemSelectionViewModel;

        private void SelectedList_LayoutUpdated(object sender, EventArgs e)
        {
            if (SelectedList.View is GridView gridView)
            {
                // One character is taken as one font size wide, so the width is font size times
                // text length.
                var charWidth = SelectedList.FontSize;

                var maxcolwidth = 0.0;

                if (ViewModel.SelectedItems != null)
                {
                    foreach (var item in ViewModel.SelectedItems)
                    {
                        // Keeps the largest value; font size 11 with a longest text of 20
                        // characters gives 220.
                        maxcolwidth = Math.Max(maxcolwidth, charWidth * item.Data.Text.Length);
                    }
                }

                // A width of 0, from no selected items or only empty texts, leaves every column as
                // it is.
                if (!maxcolwidth.Equals(0.0))
                {
                    foreach (var column in gridView.Columns)
                    {
                        column.Width = maxcolwidth;
                    }
                }
            }
        }

        public void SetOutputList(List<string> list)
        {
            if (ViewModel != null)
                ViewModel.OutputItems = list;
        }
    }
}
