/*
 * Hosts the add-samples dialog for one lab and owns its AddBSRSamplesViewModel. The constructor
 * creates the view model and hooks its events, Loaded binds it, Closing commits the focused field,
 * and Closed unhooks and disposes it. When the view model raises SamplesAdded, the window closes
 * without the Closing commit.
 */
using System;
using RalreTra.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Helpers;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for AddBSRSamplesWindow.xaml
    /// </summary>
    public partial class AddBSRSamplesWindow : CysavelWindow
    {
        int labId;
        AddBSRSamplesViewModel vm;
        public AddBSRSamplesWindow(int labId)
        {
            this.labId = labId;
            this.InitializeComponent();

            vm = new AddBSRSamplesViewModel(labId);
            vm.SamplesAdded += vm_SamplesAdded;
            vm.SelectAll += vm_SelectAll;

            this.Loaded += AddBSRSamplesWindow_Loaded;
            this.Closed += AddBSRSamplesWindow_Closed;
            this.Closing += AddBSRSamplesWindow_Closing;
        }

        /// <summary>
        /// Raised by the view model to put the caret in IndividualTextBox with its text selected,
        /// ready to be overwritten.
        /// </summary>
        private void vm_SelectAll(object sender, EventArgs e)
        {
            IndividualTextBox.Focus();
            IndividualTextBox.SelectAll();
        }

        void AddBSRSamplesWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DataContext = vm;
        }

        void AddBSRSamplesWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Pushes any edit still pending in the focused control into its binding before the
            // window goes away.
            ChangeTrackingHelper.CommitFocusedField(this);
        }

        void AddBSRSamplesWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= AddBSRSamplesWindow_Loaded;
            this.Closed -= AddBSRSamplesWindow_Closed;
            this.Closing -= AddBSRSamplesWindow_Closing;
            if (vm != null)
            {
                vm.SamplesAdded -= vm_SamplesAdded;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }
        void vm_SamplesAdded(object sender, EventArgs e)
        {
            // Detaching Closing first means a close after samples are added skips the
            // focused-field commit.
            this.Closing -= AddBSRSamplesWindow_Closing;
            this.Close();
        }
    }
}
