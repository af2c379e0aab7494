/*
 * Shows the audit actions built from an AuditCompleteResponse and will not close until one is
 * chosen. The view model lives only in the DataContext. Its Close event asks the window to close.
 * Closing copies the view model's Result into the window's Result and cancels if that is null.
 * Closed unhooks events and disposes the view model. Callers read Result after the window has
 * closed.
 */
using System;
using RalreTra.Controls;
using System.ComponentModel;
using MarkupWindowLibrary.ViewModels;
using System.Windows;
using DalbeNia.Web.Models;

namespace MarkupWindowLibrary
{
    /// <summary>
    /// Interaction logic for AuditActionDialog.xaml
    /// </summary>
    public partial class AuditActionDialog : CysavelWindow
    {

        public AuditActionDialog(AuditCompleteResponse response)
        {
            InitializeComponent();
            this.ViewModel = new AuditActionViewModel(response);
            this.ViewModel.Close += new EventHandler(ViewModel_Close);
            this.Closing += new CancelEventHandler(AuditActionDialog_Closing);
            this.Closed += new EventHandler(AuditActionDialog_Closed);
          
        }

        void AuditActionDialog_Closed(object sender, EventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.Close -= new EventHandler(ViewModel_Close);
                this.ViewModel.Dispose();
                this.ViewModel = null;
            }

            this.Closing -= new CancelEventHandler(AuditActionDialog_Closing);
            this.Closed -= new EventHandler(AuditActionDialog_Closed);
        }

        void AuditActionDialog_Closing(object sender, CancelEventArgs e)
        {
            if (this.ViewModel!=null)
                this.Result = this.ViewModel.Result;
            else
                this.Result = null;

            // Every close attempt is cancelled while no action is chosen, including one started by
            // the view model's Close event, so the dialog only closes once Result has a value.
            if ((this.Result == null))
            {
                MessageBox.Show("Please select an option");
                e.Cancel = true;
            }
        }

        void ViewModel_Close(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stored in DataContext rather than a field, so setting it also rebinds the XAML. The
        /// getter yields null if DataContext holds another type.
        /// </summary>
        public AuditActionViewModel ViewModel
        {
            get
            {
                return (this.DataContext as AuditActionViewModel);
            }
            set
            {
                this.DataContext = value;
            }
        }

        private AuditAction? _Result;
        public AuditAction? Result
        {
            get
            {
                return _Result;
            }
            private set
            {
                _Result = value;
            }

        }

    }
}
