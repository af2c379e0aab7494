/*
 * Shows the sample types for animal types for one agent. The agent ID is held until Loaded, which
 * builds the view model and binds it. Without a Closing handler, closing never waits on a save. On
 * Closed the view model is disposed and unbound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditAnimalTypeSampleTypeWindow.xaml
    /// </summary>
    public partial class EditAnimalTypeSampleTypeWindow : RalreTra.Controls.CysavelWindow
    {
        private AnimalTypeSampleTypeViewModel vm;
        private int AgentID;

        public EditAnimalTypeSampleTypeWindow(int AgentID)
        {
            InitializeComponent();
            this.AgentID = AgentID;
            Loaded += EditAnimalTypeSampleTypeWindow_Loaded;
            Closed += EditAnimalTypeSampleTypeWindow_Closed;
        }

        void EditAnimalTypeSampleTypeWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditAnimalTypeSampleTypeWindow_Loaded;
            Closed -= EditAnimalTypeSampleTypeWindow_Closed;

            if (vm != null) {
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void EditAnimalTypeSampleTypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Until this runs, vm is null. The null check in Closed relies on that.
            vm = new AnimalTypeSampleTypeViewModel(AgentID);
            DataContext = vm;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // This is a plain Close. No Closing handler is attached, so no focused field is
            // committed and nothing is saved first.
            Close();
        }

    }
}
