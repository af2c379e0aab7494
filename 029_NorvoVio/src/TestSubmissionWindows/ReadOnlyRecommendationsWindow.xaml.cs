/*
 * Wraps a RecommendationsViewModel that is created in the constructor, so
 * LoadSampleRecommendations can fill it before the window is shown. The view model becomes the
 * DataContext only on Loaded, and its Close event closes the window. On Closed, the event is
 * unhooked, the view model is disposed and the DataContext is cleared.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for ReadOnlyRecommendationsWindow.xaml
    /// </summary>
    public partial class ReadOnlyRecommendationsWindow
    {
        private RecommendationsViewModel vm;

        public ReadOnlyRecommendationsWindow()
        {
            InitializeComponent();
            Loaded += ReadOnlyRecommendationsWindow_Loaded;
            Closed += ReadOnlyRecommendationsWindow_Closed;

            // Built here rather than in Loaded so a caller can load data between construction and
            // showing.
            vm = new RecommendationsViewModel();
            vm.Close += vm_Close;
        }

        private void ReadOnlyRecommendationsWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= ReadOnlyRecommendationsWindow_Loaded;
            Closed -= ReadOnlyRecommendationsWindow_Closed;

            if (vm != null)
            {
                vm.Close -= vm_Close;

                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }
        
        private void ReadOnlyRecommendationsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = vm;
        }

        /// <summary>
        /// Forwards the sample ID straight to the view model, which Closed sets to null, so it is
        /// meant for use before the window closes.
        /// </summary>
        public void LoadSampleRecommendations(int sampleId)
        {
            vm.LoadSampleRecommendations(sampleId);
        }

        private void vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
