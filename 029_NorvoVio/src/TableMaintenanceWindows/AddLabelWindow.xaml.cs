/*
 * Code-behind for a window bound to a LabelViewModel built for the AnimalType passed in. Loaded
 * creates the view model, subscribes to LabelAdded and sets the DataContext. LabelAdded closes the
 * window, and Closed detaches the handlers, disposes the view model and clears the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using NorvoVio.Models;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for AddLabelWindow.xaml
    /// </summary>
    public partial class AddLabelWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// Stored until Loaded, which passes it to the LabelViewModel constructor.
        /// </summary>
        private AnimalType animalType;
        private LabelViewModel vm;

        public AddLabelWindow(AnimalType animalType)
        {
            InitializeComponent();
            this.animalType = animalType;
            this.Loaded += new RoutedEventHandler(AddLabelWindow_Loaded);
            this.Closed += new EventHandler(AddLabelWindow_Closed);
        }

        void AddLabelWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(AddLabelWindow_Loaded);
            this.Closed -= new EventHandler(AddLabelWindow_Closed);
            if (vm != null)
            {
                vm.LabelAdded -= new EventHandler(vm_LabelAdded);
                // Disposed only here, after LabelAdded is detached. vm is null when the window
                // closed before it loaded.
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }


        void AddLabelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new LabelViewModel(animalType);
            vm.LabelAdded += new EventHandler(vm_LabelAdded);
            this.DataContext = vm;
        }

        void vm_LabelAdded(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
