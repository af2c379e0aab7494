/*
 * Runs a sample type and particle type editing screen. A SampleTypeParticleTypeViewModel is
 * created on Loaded and bound as the data context. After Closed, the handlers are unhooked and the
 * view model is disposed. There is no Closing handler, so the view model cannot stop a close.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using RalreTra.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditSampleTypeParticleTypeWindow.xaml
    /// </summary>
    public partial class EditSampleTypeParticleTypeWindow : CysavelWindow
    {
        private SampleTypeParticleTypeViewModel vm = null;

        public EditSampleTypeParticleTypeWindow()
        {
            this.InitializeComponent();
            this.Loaded += EditSampleTypeParticleTypeWindow_Loaded;
            this.Closed += EditSampleTypeParticleTypeWindow_Closed;
        }

        /// <summary>
        /// vm is null if Loaded never ran, and the check skips cleanup in that case.
        /// </summary>
        private void EditSampleTypeParticleTypeWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditSampleTypeParticleTypeWindow_Loaded;
            this.Closed -= EditSampleTypeParticleTypeWindow_Closed;
            if (vm != null)
            {
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditSampleTypeParticleTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new SampleTypeParticleTypeViewModel();
            this.DataContext = vm;
        }


    }

}
