/*
 * Code-behind for a representative editing window that takes a RepresentitivesEditViewModel from
 * DataContext and closes when that view model raises CloseView. It forwards the caller's delegates
 * and a company id: one delegate returns the current representatives, and the add and remove
 * delegates each take an int id.
 */
using ClientManagementModule.ViewModels;
using ClientManagementModule.Shared.Models.Contacts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    public partial class RepresentitivesEditWindow : CysavelWindow
    {
        public RepresentitivesEditWindow()
        {
            InitializeComponent();
            // Subscribes only if the XAML set DataContext during InitializeComponent; a view model
            // assigned later never closes this window.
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
        private RepresentitivesEditViewModel ViewModel => DataContext as RepresentitivesEditViewModel;

        public void SelectContacts(Func<Task<IEnumerable<Representitive>>> selectedContactsFunction, Func<int, Task> addContactAction, Func<int, Task> removeContactAction)
        {
            // The first delegate returns Representitive items, unlike the Contact-based selection
            // windows.
            this.ViewModel?.SelectContacts(selectedContactsFunction, addContactAction, removeContactAction);
        }

        /// <summary>
        /// Only hands the company id to the view model; representatives added later take it.
        /// </summary>
        public void LoadCompanyRepresentitives(int companyid)
        {
            ViewModel?.LoadCompanyRepresentitives(companyid);
        }
    }
}
