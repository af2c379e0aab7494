/*
 * A search window seeded with the caller's text. On Loaded, it creates a SearchAllViewModel,
 * copies that text into SearchString and binds the model. It closes itself when the model raises
 * Close and reports the chosen tab's Name through SelectedTabName. Typing resets the selection to
 * the first tab. Closed removes every handler and disposes the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Models;
using NorvoVio.Helpers;


namespace NorvoVio.SearchWindows
{
    /// <summary>
    /// Interaction logic for SearchAllWindow.xaml
    /// </summary>
    public partial class SearchAllWindow : CysavelWindow
    {
        private SearchAllViewModel vm;
        private string searchInput;

        public SearchAllWindow(string searchInput)
        {
            this.searchInput = searchInput;
            InitializeComponent();
            this.Loaded += SearchAllWindow_Loaded;
            this.Closed += SearchAllWindow_Closed;
        }
        private void SearchAllWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= SearchAllWindow_Loaded;
            this.Closed -= SearchAllWindow_Closed;
            if (vm != null)
            {
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }            
            SearchFilterTabs.SelectionChanged -= TabControl_SelectionChanged;
        }
        void SearchAllWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new SearchAllViewModel();
            vm.SearchString = searchInput;
            this.DataContext = vm;
            // The view model closes the window by raising Close rather than holding a reference to
            // it.
            vm.Close += vm_close;
            SearchFilterTabs.SelectionChanged += TabControl_SelectionChanged;
            searchtextTexBox.Focus();
        }

        private void vm_close(object sender, EventArgs e)
        {
            // Any exception from Close is discarded, so it never propagates back into the view
            // model's event.
            try
            {
                this.Close();
            }
            catch
            {
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs. The TabControl
            // source check ignores those, and unnamed tabs leave SelectedTabName unchanged.
            if (e.Source is TabControl && SearchFilterTabs.SelectedItem as TabItem != null)
            {
                TabItem selectedTab = (TabItem)SearchFilterTabs.SelectedItem;
                if (!string.IsNullOrWhiteSpace(selectedTab.Name))
                {
                    vm.SelectedTabName = selectedTab.Name;
                }
            }
        }

        private void searchtextTexBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Resetting to index 0 raises SelectionChanged once that handler is attached, which
            // sends the first tab's name to the view model.
            SearchFilterTabs.SelectedIndex = 0;
        }
    }
}
