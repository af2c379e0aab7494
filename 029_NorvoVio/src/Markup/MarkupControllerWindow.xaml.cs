/*
 * A window that creates a new MarkupControllerViewModel on Loaded and sets it as its DataContext.
 * On Closed, it removes both of its handlers, disposes the view model and clears the DataContext,
 * so nothing stays bound after closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.Controls;
using System.Windows.Ink;

namespace NorvoVio.Markup
{
    /// <summary>
    /// Interaction logic for MarkupControllerWindow.xaml
    /// </summary>
    public partial class MarkupControllerWindow : CysavelWindow
    {
        private MarkupControllerViewModel vm;
        public MarkupControllerWindow()
        {
            InitializeComponent();
            this.Loaded += MarkupControllerWindow_Loaded;
            this.Closed += MarkupControllerWindow_Closed;
        }
        void MarkupControllerWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= MarkupControllerWindow_Loaded;
            this.Closed -= MarkupControllerWindow_Closed;
            // vm is still null if the window closes before Loaded has run, and then there is
            // nothing to dispose.
            if (vm != null)
            {
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }
        void MarkupControllerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new MarkupControllerViewModel();
            this.DataContext = vm;
        }
    }
}
