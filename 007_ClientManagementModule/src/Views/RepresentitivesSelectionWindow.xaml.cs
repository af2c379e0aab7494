/*
 * Code-behind for a representative selection window that reuses ContactSelectionViewModel from
 * DataContext, so it works on Contact items as the contact selection window does. It closes on
 * CloseView and forwards the caller's delegates unchanged.
 */
using ClientManagementModule.ViewModels;
using ClientManagementModule.Shared.Models.Contacts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    public partial class RepresentitivesSelectionWindow : CysavelWindow
    {
        public RepresentitivesSelectionWindow()
        {
            InitializeComponent();
            SetCloseEvent();
        }

        private void SetCloseEvent()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.CloseView += (s, e) =>
                {
                    Close();
                };
            }
        }
        private ContactSelectionViewModel ViewModel => DataContext as ContactSelectionViewModel;

        public void SelectContacts(Func<Task<IEnumerable<Contact>>> selectedContactsFunction, Func<int, Task> addContactAction, Func<int, Task> removeContactAction, Func<int, int, Task<IEnumerable<Contact>>> loadedContactsFunction = null, Action editAction = null)
        {
            // The loader taking two int arguments and the edit action are optional, and null is
            // passed through when the caller omits them.
            this.ViewModel?.SelectContacts(selectedContactsFunction, addContactAction, removeContactAction, loadedContactsFunction, editAction);
        }
    }
}
