/*
 * Edits company service types for one agent. The agent ID is kept until Loaded, which builds the
 * view model, binds it and subscribes to its CloseCompanyServiceTypeEmailView event. A user close
 * commits the focused field and asks CloseSave, and a false result cancels the close. A close
 * raised by the view model skips that check. On Closed the handlers come off and the view model is
 * disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.SharedClasses;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditCompanyServiceTypeWindow.xaml
    /// </summary>
    public partial class EditCompanyServiceTypeWindow : RalreTra.Controls.CysavelWindow
    {
        private CompanyServiceTypeViewModel vm;
        private int AgentID;

        public EditCompanyServiceTypeWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            Loaded += EditCompanyServiceTypeWindow_Loaded;
            Closed += EditCompanyServiceTypeWindow_Closed;
            Closing += EditCompanyServiceTypeWindow_Closing;
        }

        void EditCompanyServiceTypeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // CloseSave returning false keeps the window open.
            e.Cancel = !vm.CloseSave();
        }

        void EditCompanyServiceTypeWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditCompanyServiceTypeWindow_Loaded;
            Closed -= EditCompanyServiceTypeWindow_Closed;
            Closing -= EditCompanyServiceTypeWindow_Closing;

            if (vm != null) {
                // This must remove the same event that Loaded subscribed to, so the disposed view
                // model holds no reference to this window.
                vm.CloseCompanyServiceTypeEmailView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditCompanyServiceTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new CompanyServiceTypeViewModel(AgentID);
            // Close requests from this view model arrive through CloseCompanyServiceTypeEmailView
            // rather than a CloseView event, and vm_CloseView handles them.
            vm.CloseCompanyServiceTypeEmailView += vm_CloseView;
            DataContext = vm;
        }




        void vm_CloseView(object sender, EventArgs e)
        {
            // Removing Closing first stops the Close below from running CloseSave again.
            Closing -= EditCompanyServiceTypeWindow_Closing;
            Close();
        }
    }
}
