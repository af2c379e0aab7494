/*
 * Edits the price of one animal subtype. The constructor stores the subtype ID, current price and
 * name, and Loaded passes them into a new AnimalPriceViewModel, which becomes the DataContext. A
 * user close commits the focused field and is cancelled if CloseSave fails. A CloseView request
 * from the view model closes without that check. On Closed the handlers are removed and the view
 * model is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ViewModels;
using RalreTra.SharedClasses;

namespace NorvoVio.TableMaintenanceWindows
{
    /// <summary>
    /// Interaction logic for EditAnimalPriceWindow.xaml
    /// </summary>
    public partial class EditAnimalPriceWindow : RalreTra.Controls.CysavelWindow
    {
        /// <summary>
        /// These three fields are read only on Loaded, to build the view model. Changing them after
        /// that has no effect on what the window shows.
        /// </summary>
        private int subTypeAnimalId;
        private double price;
        private string animalName;

        private AnimalPriceViewModel vm;
        public EditAnimalPriceWindow(int subTypeAnimalId, double price, string animalName)
        {
            InitializeComponent();
            this.subTypeAnimalId = subTypeAnimalId;
            this.price = price;
            this.animalName = animalName;

            Loaded += EditAnimalPriceWindow_Loaded;
            Closed += EditAnimalPriceWindow_Closed;
            Closing += EditAnimalPriceWindow_Closing;
        }

        void EditAnimalPriceWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ObvoTia.Helpers.ChangeTrackingHelper.CommitFocusedField(this);
            // CloseSave returning false sets Cancel, and the window stays open.
            e.Cancel = !vm.CloseSave();
        }

        void EditAnimalPriceWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= EditAnimalPriceWindow_Loaded;
            Closed -= EditAnimalPriceWindow_Closed;
            Closing -= EditAnimalPriceWindow_Closing;

            // The view model is null if the window closes before Loaded; otherwise the window
            // unhooks it, disposes it and unbinds it.
            if (vm != null) {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }


        private void EditAnimalPriceWindow_Loaded(object sender, RoutedEventArgs e)
        {

            vm = new AnimalPriceViewModel(subTypeAnimalId, price, animalName);
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }




        void vm_CloseView(object sender, EventArgs e)
        {
            // Removing Closing first stops the Close below from running CloseSave again.
            Closing -= EditAnimalPriceWindow_Closing;
            Close();
        }

    }
}
