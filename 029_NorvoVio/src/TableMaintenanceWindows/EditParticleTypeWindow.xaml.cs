/*
 * Runs a particle type editing screen. On load it creates a ParticleTypeViewModel, makes it the
 * data context and listens for its CloseView event. When the user closes the window, the focused
 * field is committed, then the view model's CloseSave is called, and the close is cancelled if
 * that returns false. A close raised by the view model skips that check. Once the window has
 * closed, it removes its handlers and disposes the view model.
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
    /// Interaction logic for EditParticleTypeWindow.xaml
    /// </summary>
    public partial class EditParticleTypeWindow : CysavelWindow
    {
        /// <summary>
        /// Null until Loaded runs, and null again after Closed.
        /// </summary>
        private ParticleTypeViewModel vm = null;

        public EditParticleTypeWindow()
        {
            this.InitializeComponent();
            this.Loaded += EditParticleTypeWindow_Loaded;
            this.Closed += EditParticleTypeWindow_Closed;
            this.Closing += EditParticleTypeWindow_Closing;
        }

        private void EditParticleTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The focused field is committed before CloseSave is called, so the commit always
            // happens first.
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditParticleTypeWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditParticleTypeWindow_Loaded;
            this.Closed -= EditParticleTypeWindow_Closed;
            this.Closing -= EditParticleTypeWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditParticleTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new ParticleTypeViewModel();
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        /// <summary>
        /// Removing the Closing handler first lets this close go through without calling CloseSave
        /// again.
        /// </summary>
        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditParticleTypeWindow_Closing;
            this.Close();
        }
    }

}
