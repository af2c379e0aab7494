using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Adds or edits one particle type group.
    /// </summary>
    public partial class ParticleTypeGroupWindow : CysavelWindow
    {
        private ParticleTypeGroupViewModel vm;

        public void NewParticleTypeGroup()
        {
            vm.NewParticleTypeGroup();
        }

        public void LoadParticleTypeGroup(int id)
        {
            vm.LoadParticleTypeGroup(id);
        }

        public ParticleTypeGroupWindow()
        {
            InitializeComponent();

            vm = new ParticleTypeGroupViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += ParticleTypeGroupWindow_Closing;
            Closed += ParticleTypeGroupWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void ParticleTypeGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void ParticleTypeGroupWindow_Closed(object sender, EventArgs e)
        {
            Closing -= ParticleTypeGroupWindow_Closing;
            Closed -= ParticleTypeGroupWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            // Closing is detached first: the view model asked to close, so no save prompt.
            Closing -= ParticleTypeGroupWindow_Closing;
            Close();
        }
    }
}
