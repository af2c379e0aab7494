/*
 * Edits a company record for the agent ID passed to the constructor. The view model is created on
 * Loaded and bound as DataContext. A user-started close goes through the Closing handler, which
 * the view model can veto, while a close the view model requests skips that check. Closed unhooks
 * every handler and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.Helpers;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    ///     Interaction logic for EditCompanyWindow.xaml
    /// </summary>
    public partial class EditCompanyWindow : RalreTra.Controls.CysavelWindow
    {
        private readonly int AgentID;

        private CompanyViewModel vm;

        public EditCompanyWindow(int AgentID)
        {
            InitializeComponent();

            this.AgentID = AgentID;

            Loaded += EditCompanyWindow_Loaded;
            Closed += EditCompanyWindow_Closed;
            Closing += EditCompanyWindow_Closing;
        }

        private void EditCompanyWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The focused field is committed first so that text still held by the control reaches
            // the view model before CloseSave decides. A false result sets e.Cancel and keeps the
            // window open.
            ChangeTrackingHelper.CommitFocusedField(this);
            e.Cancel = !vm.CloseSave();
        }

        private void EditCompanyWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditCompanyWindow_Loaded;
            Closed -= EditCompanyWindow_Closed;
            Closing -= EditCompanyWindow_Closing;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditCompanyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new CompanyViewModel(AgentID);
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        private void vm_CloseView(object sender, System.EventArgs e)
        {
            // Closing is detached before Close() is called, so the CloseSave check is not run a
            // second time for a close the view model asked for itself.
            Closing -= EditCompanyWindow_Closing;
            this.Close();
        }
    }
}
