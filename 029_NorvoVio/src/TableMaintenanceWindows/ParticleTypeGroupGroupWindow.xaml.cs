using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Adds or edits one group of particle type groups.
    /// </summary>
    public partial class ParticleTypeGroupGroupWindow : CysavelWindow
    {
        private ParticleTypeGroupGroupViewModel vm;

        public void NewParticleTypeGroupGroup()
        {
            vm.NewParticleTypeGroupGroup();
        }

        public void LoadParticleTypeGroupGroup(int id)
        {
            vm.LoadParticleTypeGroupGroup(id);
        }

        public ParticleTypeGroupGroupWindow()
        {
            InitializeComponent();

            vm = new ParticleTypeGroupGroupViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += ParticleTypeGroupGroupWindow_Closing;
            Closed += ParticleTypeGroupGroupWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void ParticleTypeGroupGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void ParticleTypeGroupGroupWindow_Closed(object sender, EventArgs e)
        {
            Closing -= ParticleTypeGroupGroupWindow_Closing;
            Closed -= ParticleTypeGroupGroupWindow_Closed;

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
            Closing -= ParticleTypeGroupGroupWindow_Closing;
            Close();
        }
    }
}
