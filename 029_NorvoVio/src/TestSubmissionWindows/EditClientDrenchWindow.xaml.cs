/*
 * Edits one client drench record by id. The view model is created on Loaded rather than in the
 * constructor, and closing is gated by the view model's CloseSave result. Closed unhooks the
 * window's events and disposes the view model. A CloseView raised by the view model bypasses the
 * CloseSave gate.
 */
using System;
using System.Windows;
using RalreTra.Events;
using RalreTra.Shared;
using NorvoVio.ViewModels;
using NorvoVio.Helpers;
using RalreTra.Helpers;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for EditDrenchWindow.xaml
    /// </summary>
    public partial class EditClientDrenchWindow : CysavelWindow
    {
        int DrenchId;

        EditClientDrenchViewModel vm;

        public EditClientDrenchWindow(int drenchId)
        {
            this.InitializeComponent();

            DrenchId = drenchId;

            this.Loaded += EditClientDrenchWindow_Loaded;
            this.Closed += EditClientDrenchWindow_Closed;
            this.Closing += EditClientDrenchWindow_Closing;
        }

        void EditClientDrenchWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ChangeTrackingHelper.CommitFocusedField(this);
            // The focused field is committed first so CloseSave sees the latest value. A false
            // result cancels the close and keeps the window open.
            e.Cancel = !vm.CloseSave();
        }

        void EditClientDrenchWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= EditClientDrenchWindow_Loaded;
            this.Closed -= EditClientDrenchWindow_Closed;
            this.Closing -= EditClientDrenchWindow_Closing;
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        void EditClientDrenchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new EditClientDrenchViewModel(DrenchId);
            vm.CloseView += vm_CloseView;
            this.DataContext = vm;
        }

        void vm_CloseView(object sender, EventArgs e)
        {
            // Removing the Closing handler lets this close go ahead without passing through
            // CloseSave.
            this.Closing -= EditClientDrenchWindow_Closing;
            this.Close();
        }

        void vm_DrenchUpdated(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
