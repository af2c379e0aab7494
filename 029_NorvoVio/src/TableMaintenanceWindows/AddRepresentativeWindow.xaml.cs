/*
 * Adds a representative for a company. The company and agent ID go to a new
 * RepresentativeViewModel, and the window closes itself when that view model raises
 * RepresentativeAdded.
 */
using System;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Adds a representative to a company.
    /// </summary>
    public partial class AddRepresentativeWindow : CysavelWindow
    {
        private RepresentativeViewModel vm;

        public AddRepresentativeWindow(Company company, int agentId)
        {
            InitializeComponent();

            vm = new RepresentativeViewModel(company, agentId);
            vm.RepresentativeAdded += vm_RepresentativeAdded;
            DataContext = vm;

            Closed += AddRepresentativeWindow_Closed;
        }

        private void AddRepresentativeWindow_Closed(object sender, EventArgs e)
        {
            Closed -= AddRepresentativeWindow_Closed;

            if (vm != null)
            {
                // The event is detached before disposal so the view model holds no reference back
                // to this window.
                vm.RepresentativeAdded -= vm_RepresentativeAdded;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_RepresentativeAdded(object sender, EventArgs e)
        {
            // Close fires Closed, so the detach and disposal above follow directly from a
            // successful add.
            Close();
        }
    }
}
