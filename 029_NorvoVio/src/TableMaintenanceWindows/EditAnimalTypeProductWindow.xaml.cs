/*
 * Shows the animal-type products for one agent. The ID is stored, and on Loaded a view model is
 * built for it and bound. No Closing handler is attached, so nothing is committed or saved when
 * the window closes. On Closed the view model is disposed and unbound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditAnimalTypeProductWindow.xaml
    /// </summary>
    public partial class EditAnimalTypeProductWindow : RalreTra.Controls.CysavelWindow
    {
        private AnimalTypeProductViewModel vm;
        private int AgentID;

        public EditAnimalTypeProductWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            Loaded += EditAnimalTypeProductWindow_Loaded;
            Closed += EditAnimalTypeProductWindow_Closed;
        }

        void EditAnimalTypeProductWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditAnimalTypeProductWindow_Loaded;
            Closed -= EditAnimalTypeProductWindow_Closed;

            if (vm != null) {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditAnimalTypeProductWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is built on Loaded, so vm stays null until the window is shown;
            // Closed checks for that.
            vm = new AnimalTypeProductViewModel(AgentID);
            DataContext = vm;
        }

    }
}
