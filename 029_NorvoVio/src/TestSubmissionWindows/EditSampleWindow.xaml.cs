/*
 * Backs a window for editing a sample. The caller constructs it, optionally read-only, and then
 * calls LoadExistingSample before showing it. View model events are hooked at Loaded. Closing
 * calls the helper and cancels when CloseSave returns false. CloseView detaches that check and
 * closes directly. SampleEdited is subscribed but leaves the window open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class EditSampleWindow : CysavelWindow
    {
        private SampleViewModel vm;

        /// <summary>
        /// Defaults to true, which makes the sample editable.
        /// </summary>
        public EditSampleWindow(bool isWritable = true)
        {
            InitializeComponent();

            this.Loaded += EditSampleWindow_Loaded;
            this.Closed += EditSampleWindow_Closed;
            this.Closing += EditSampleWindow_Closing;

            vm = new SampleViewModel(isWritable); //this must be done BEFORE the loaded event or else data context for the values will not bind properly
        }

        /// <summary>
        /// Loads an existing sample into the view model.
        /// </summary>
        public void LoadExistingSample(int sampleId)
        {
            // Works before the window is shown because vm exists from the constructor, but it must
            // be called before the window closes, since Closed sets vm to null.
            vm.LoadExistingSample(sampleId);
        }

        private void EditSampleWindow_Closing(object sender, CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // A false result keeps the window open.
            e.Cancel = !vm.CloseSave();
        }

        private void EditSampleWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditSampleWindow_Loaded;
            this.Closed -= EditSampleWindow_Closed;
            this.Closing -= EditSampleWindow_Closing;

            if (vm != null)
            {
                vm.SampleEdited -= vm_SampleEdited;
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditSampleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm.SampleEdited += vm_SampleEdited;
            vm.CloseView += vm_CloseView;
            this.DataContext = vm;
        }

        /// <summary>
        /// Does nothing, so an edit alone never closes the window.
        /// </summary>
        private void vm_SampleEdited(object sender, EventArgs e)
        {
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // Removing the handler first means CloseSave cannot cancel a close the view model
            // requested.
            this.Closing -= EditSampleWindow_Closing;
            this.Close();
        }
    }
}
