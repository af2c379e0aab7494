/*
 * Backs a read-only view of a sample. The view model is created and given the sample id in the
 * constructor, and only bound at Loaded. No view model events are handled, so the window closes
 * only from outside. Closed disposes the view model.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class EditSampleReadOnlyWindow : CysavelWindow
    {
        private ReadOnlySampleViewModel vm;

        public EditSampleReadOnlyWindow(int sampleId)
        {
            InitializeComponent();

            vm = new ReadOnlySampleViewModel(); //this must be done BEFORE the loaded event or else data context for the values will not bind properly
            vm.ViewSampleReadOnly(sampleId);

            this.Loaded += EditSampleReadOnlyWindow_Loaded;
            this.Closed += EditSampleReadOnlyWindow_Closed;
        }

        private void EditSampleReadOnlyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
        }

        private void EditSampleReadOnlyWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditSampleReadOnlyWindow_Loaded;
            this.Closed -= EditSampleReadOnlyWindow_Closed;

            // vm is set in the constructor, so it is non-null here on the first Closed.
            if (vm != null)
            {
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }
    }
}
