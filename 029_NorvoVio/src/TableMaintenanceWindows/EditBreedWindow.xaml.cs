/*
 * Edits breeds for one agent through a BreedViewModel. The view model is created from the stored
 * agent ID on Loaded and bound as the DataContext. A user close commits the focused field and is
 * cancelled when CloseSave returns false. The view model can close the window through CloseView
 * without that check. Closed unhooks the handlers, disposes the view model and unbinds it.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.SharedClasses;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditBreedWindow.xaml
    /// </summary>
    public partial class EditBreedWindow : RalreTra.Controls.CysavelWindow
    {
        private int AgentID;
        private BreedViewModel vm;
        public EditBreedWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            Loaded += EditBreedWindow_Loaded;
            Closed += EditBreedWindow_Closed;
            Closing += EditBreedWindow_Closing;
        }

        void EditBreedWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // The close proceeds only if CloseSave returns true.
            e.Cancel = !vm.CloseSave();
        }




        void EditBreedWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditBreedWindow_Loaded;
            Closed -= EditBreedWindow_Closed;
            Closing -= EditBreedWindow_Closing;

            if (vm != null) {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditBreedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The agent ID from the constructor is used only here, to build the view model.
            vm = new BreedViewModel(AgentID);
            vm.CloseView += vm_CloseView;
            DataContext = vm;

         

        }

        void vm_CloseView(object sender, EventArgs e)
        {
            // Detaching Closing means the Close below does not run the save check again.
            Closing -= EditBreedWindow_Closing;
            Close();
        }
    }
}
