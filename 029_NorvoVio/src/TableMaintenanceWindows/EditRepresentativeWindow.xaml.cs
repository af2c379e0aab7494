/*
 * Runs a representative editing screen for one agent id. The id is stored by the constructor and
 * passed to a new RepresentativeViewModel on Loaded, which then becomes the data context. A close
 * by the user commits the focused field and is cancelled unless CloseSave returns true. The view
 * model's CloseView event closes the window directly. After Closed, all handlers are removed and
 * the view model is disposed.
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
    /// Interaction logic for EditRepresentativeWindow.xaml
    /// </summary>
    public partial class EditRepresentativeWindow : CysavelWindow
    {
        /// <summary>
        /// Read only when the view model is created on load.
        /// </summary>
        private int AgentID;
        private RepresentativeViewModel vm = null;

        public EditRepresentativeWindow(int AgentID)
        {
            this.InitializeComponent();
            this.AgentID = AgentID;
            this.Loaded += EditRepresentativeWindow_Loaded;
            this.Closed += EditRepresentativeWindow_Closed;
            this.Closing += EditRepresentativeWindow_Closing;
        }

        private void EditRepresentativeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }


        private void EditRepresentativeWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditRepresentativeWindow_Loaded;
            this.Closed -= EditRepresentativeWindow_Closed;
            this.Closing -= EditRepresentativeWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= new EventHandler(vm_CloseView);
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        private void EditRepresentativeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new RepresentativeViewModel(AgentID);
            vm.CloseView += new EventHandler(vm_CloseView);
            this.DataContext = vm;
        }

        /// <summary>
        /// The Closing handler is removed before Close, so this close does not call CloseSave.
        /// </summary>
        void vm_CloseView(object sender, EventArgs e)
        {
            this.Closing -= EditRepresentativeWindow_Closing;
            this.Close();
        }
    }

}
