/*
 * Shows a dialog bound to an EmailResultsViewModel passed in by the caller. The view model closes
 * it by raising CloseCCView. On Closed the window unhooks that handler and its own, then clears
 * DataContext without disposing the view model.
 */
using System;
using System.Net.Mail;
using RalreTra.Controls;
using RalreTra.Helpers;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for AddCCWindow.xaml
    /// </summary>
    public partial class AddCCWindow : CysavelWindow
    {
        public AddCCWindow(ViewModels.EmailResultsViewModel vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;

            this.Closed += AddCCWindow_Closed;

            if (vm != null)
            {
            vm.CloseCCView += vm_CloseCCView;
            }
        }

        void vm_CloseCCView(object sender, EventArgs e)
        {
            this.Close();
        }

        void AddCCWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= AddCCWindow_Closed;
            // This is skipped when a null view model was passed, since nothing was subscribed.
            if (this.DataContext != null)
            {
                ((ViewModels.EmailResultsViewModel)this.DataContext).CloseCCView -= vm_CloseCCView;
                this.DataContext = null;
            }
        }
    }
}
