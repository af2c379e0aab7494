/*
 * Runs a sample type editing screen backed by a SampleTypeViewModel created on Loaded. A close by
 * the user commits the focused field, then calls CloseSave, and the window stays open when that
 * returns false. The view model's CloseView event closes the window without that check. After
 * Closed, the handlers are removed and the view model is disposed.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Helpers;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditSampleTypeWindow.xaml
    /// </summary>
    public partial class EditSampleTypeWindow : CysavelWindow
    {
        /// <summary>
        /// Null before Loaded and after Closed.
        /// </summary>
        private SampleTypeViewModel vm = null;

        public EditSampleTypeWindow()
        {
            this.InitializeComponent();
            this.Loaded += EditSampleTypeWindow_Loaded;
            this.Closed += EditSampleTypeWindow_Closed;
            this.Closing += EditSampleTypeWindow_Closing;
        }

        private void EditSampleTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditSampleTypeWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditSampleTypeWindow_Loaded;
            this.Closed -= EditSampleTypeWindow_Closed;
            this.Closing -= EditSampleTypeWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditSampleTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new SampleTypeViewModel();
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        /// <summary>
        /// The Closing handler is unhooked before Close, so CloseSave is not called a second time.
        /// </summary>
        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditSampleTypeWindow_Closing;
            this.Close();
        }
    }

}
