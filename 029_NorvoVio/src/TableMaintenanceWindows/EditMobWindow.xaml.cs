/*
 * Edits mob data through a MobViewModel that is built on Loaded, subscribed for CloseView and
 * bound as DataContext. A user-started close commits the focused field and lets CloseSave cancel
 * it. A close the view model requests bypasses that handler. Closed unhooks the handlers and
 * disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditMobWindow.xaml
    /// </summary>
    public partial class EditMobWindow : RalreTra.Controls.CysavelWindow
    {
        private MobViewModel vm;

        public EditMobWindow()
        {
            InitializeComponent();
            Loaded += EditMobWindow_Loaded;
            Closed += EditMobWindow_Closed;
            Closing += EditMobWindow_Closing;
        }

        private void EditMobWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            // e.Cancel is the negation of CloseSave's result, so the window stays open when
            // CloseSave returns false.
            e.Cancel = !vm.CloseSave();
        }

        private void EditMobWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditMobWindow_Loaded;
            Closed -= EditMobWindow_Closed;
            Closing -= EditMobWindow_Closing;

            if (vm != null)
            {
                // CloseView is detached before Dispose, and DataContext is then cleared so that
                // bindings release the view model.
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditMobWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new MobViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Removing Closing before Close() keeps the view model's own close request from being
            // checked by CloseSave again.
            Closing -= EditMobWindow_Closing;
            this.Close();
        }
    }
}
