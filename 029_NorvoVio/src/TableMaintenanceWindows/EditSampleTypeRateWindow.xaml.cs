/*
 * Runs a sample type rate editing screen for one agent id. A SampleTypeRateViewModel built from
 * that id on Loaded becomes the data context. A close by the user commits the focused field and is
 * cancelled if CloseSave returns false. The view model's CloseView event closes the window without
 * that check. After Closed, the window detaches its handlers and disposes the view model.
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
    /// Interaction logic for EditSampleTypeRateWindow.xaml
    /// </summary>
    public partial class EditSampleTypeRateWindow : CysavelWindow
    {
        /// <summary>
        /// Set by the constructor and used once, when the view model is built.
        /// </summary>
        private int AgentID;
        private SampleTypeRateViewModel vm = null;

        public EditSampleTypeRateWindow(int AgentID)
        {
            this.InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += EditSampleTypeRateWindow_Loaded;
            this.Closed += EditSampleTypeRateWindow_Closed;
            this.Closing += EditSampleTypeRateWindow_Closing;
        }

        private void EditSampleTypeRateWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        /// <summary>
        /// The window's own handlers are detached first, then the view model's CloseView link, and
        /// only then is the view model disposed and released from the data context.
        /// </summary>
        private void EditSampleTypeRateWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditSampleTypeRateWindow_Loaded;
            this.Closed -= EditSampleTypeRateWindow_Closed;
            this.Closing -= EditSampleTypeRateWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditSampleTypeRateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new SampleTypeRateViewModel(AgentID);
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditSampleTypeRateWindow_Closing;
            this.Close();
        }
    }

}
