/*
 * Code-behind for a window that adds an ICD record through an AddICDRecordViewModel. Loaded
 * creates the view model, calls LoadNewICDRecord, subscribes to ICDRecordAdded and binds the view
 * model. Every close request first runs the focused-field commit helper and then CloseSave, and a
 * false result sets Cancel so the window stays open. ICDRecordAdded detaches that check before
 * closing, and Closed detaches the remaining handlers and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using NotificationMessageModule;
using NorvoVio.Helpers;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddICDRecordWindow.xaml
    /// </summary>
    public partial class AddICDRecordWindow : RalreTra.Controls.CysavelWindow
    {
        private AddICDRecordViewModel vm;

        public AddICDRecordWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddICDRecordWindow_Loaded);
            this.Closed += new EventHandler(AddICDRecordWindow_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(AddICDRecordWindow_Closing);
        }

        void AddICDRecordWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        void AddICDRecordWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddICDRecordWindow_Loaded);
            this.Closed -= new EventHandler(AddICDRecordWindow_Closed);
            if (vm != null)
            {
                vm.ICDRecordAdded -= new EventHandler(vm_ICDRecordAdded);
                vm.Dispose();
                this.DataContext = null;
                vm = null;

            }
        }

        void AddICDRecordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new AddICDRecordViewModel();
            vm.LoadNewICDRecord();
            vm.ICDRecordAdded += new EventHandler(vm_ICDRecordAdded);
            this.DataContext = vm;
        }

        void vm_ICDRecordAdded(object sender, EventArgs e)
        {
            // Without this, Close would raise Closing again, and CloseSave could block the close
            // that follows a successful add.
            this.Closing -= new System.ComponentModel.CancelEventHandler(AddICDRecordWindow_Closing);
            this.Close();
        }
    }
}
