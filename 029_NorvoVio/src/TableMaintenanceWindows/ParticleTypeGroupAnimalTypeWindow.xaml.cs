using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Adds or edits one animal type link of a particle type group.
    /// </summary>
    public partial class ParticleTypeGroupAnimalTypeWindow : CysavelWindow
    {
        private ParticleTypeGroupAnimalTypeViewModel vm;

        public void NewAnimalTypeParticleTypeGroup(int groupId, string groupName)
        {
            vm.NewAnimalTypeParticleTypeGroup(groupId, groupName);
        }

        public void LoadAnimalTypeParticleTypeGroup(int id)
        {
            vm.LoadAnimalTypeParticleTypeGroup(id);
        }

        public ParticleTypeGroupAnimalTypeWindow()
        {
            InitializeComponent();

            vm = new ParticleTypeGroupAnimalTypeViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closing += ParticleTypeGroupAnimalTypeWindow_Closing;
            Closed += ParticleTypeGroupAnimalTypeWindow_Closed;
        }

        /// <summary>
        /// The focused field is committed first; false from CloseSave keeps the window open.
        /// </summary>
        private void ParticleTypeGroupAnimalTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void ParticleTypeGroupAnimalTypeWindow_Closed(object sender, EventArgs e)
        {
            Closing -= ParticleTypeGroupAnimalTypeWindow_Closing;
            Closed -= ParticleTypeGroupAnimalTypeWindow_Closed;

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
            Closing -= ParticleTypeGroupAnimalTypeWindow_Closing;
            Close();
        }
    }
}
