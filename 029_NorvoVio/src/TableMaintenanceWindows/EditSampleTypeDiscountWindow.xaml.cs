/*
 * Runs a sample type discount editing screen for one agent id. The id is handed to a new
 * SampleTypeDiscountViewModel on Loaded, and that view model becomes the data context. A user
 * close commits the focused field and then depends on CloseSave, staying open when it returns
 * false. The view model can force a close through CloseView, which bypasses that check. After
 * Closed, handlers are detached and the view model is disposed.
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
    /// Interaction logic for EditSampleTypeDiscountWindow.xaml
    /// </summary>
    public partial class EditSampleTypeDiscountWindow : CysavelWindow
    {
        private int AgentID;
        private SampleTypeDiscountViewModel vm = null;

        public EditSampleTypeDiscountWindow(int AgentID)
        {
            this.InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += EditSampleTypeDiscountWindow_Loaded;
            this.Closed += EditSampleTypeDiscountWindow_Closed;
            this.Closing += EditSampleTypeDiscountWindow_Closing;
        }

        /// <summary>
        /// When CloseSave returns false, cancelling keeps the window open with its view model and
        /// data context still in place.
        /// </summary>
        private void EditSampleTypeDiscountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditSampleTypeDiscountWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditSampleTypeDiscountWindow_Loaded;
            this.Closed -= EditSampleTypeDiscountWindow_Closed;
            this.Closing -= EditSampleTypeDiscountWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditSampleTypeDiscountWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new SampleTypeDiscountViewModel(AgentID);
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        /// <summary>
        /// Dropping the Closing handler first means this close skips the commit and CloseSave
        /// steps.
        /// </summary>
        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditSampleTypeDiscountWindow_Closing;
            this.Close();
        }
    }

}
