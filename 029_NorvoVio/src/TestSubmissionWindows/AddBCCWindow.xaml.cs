/*
 * Shows a dialog bound to an EmailResultsViewModel passed in by the caller. The view model closes
 * the dialog by raising CloseBccView. On Closed the window detaches its handlers and clears
 * DataContext, and it leaves the view model undisposed.
 */
using System;
using System.Net.Mail;
using RalreTra.Controls;
using RalreTra.Helpers;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for AddBccWindow.xaml
    /// </summary>
    public partial class AddBCCWindow : CysavelWindow
    {
        public AddBCCWindow(ViewModels.EmailResultsViewModel vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;

            this.Closed += AddBCCWindow_Closed;
            
            if (vm != null)
            {
            vm.CloseBccView += vm_CloseBccView;
            }
        }

        void vm_CloseBccView(object sender, EventArgs e)
        {
            this.Close();
        }

        void AddBCCWindow_Closed(object sender, EventArgs e)
        {
            this.Closed -= AddBCCWindow_Closed;

            // This is skipped when a null view model was passed, because nothing was subscribed.
            // The cast expects DataContext to still hold the constructor's view model.
            if (this.DataContext != null)
            {
                ((ViewModels.EmailResultsViewModel)this.DataContext).CloseBccView -= vm_CloseBccView;
                this.DataContext = null;
            }
        }
    }
}
