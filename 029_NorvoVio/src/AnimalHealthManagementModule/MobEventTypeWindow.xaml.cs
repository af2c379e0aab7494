// The mob event type window of the animal health management module, which no part of this
// repository holds, written as this project's own: MainWindow's "Event Types" button opens it. It
// keeps the mob event types table like the stock conditions window keeps its table.
using System;
using System.Windows;
using NorvoVio.ViewModels;

namespace AnimalHealthManagementModule
{
    public partial class MobEventTypeWindow : Window
    {
        private MobEventTypeViewModel vm;

        public MobEventTypeWindow()
        {
            InitializeComponent();

            vm = new MobEventTypeViewModel();
            vm.CloseView += vm_CloseView;
            DataContext = vm;

            Closed += MobEventTypeWindow_Closed;
        }

        private void MobEventTypeWindow_Closed(object sender, EventArgs e)
        {
            Closed -= MobEventTypeWindow_Closed;

            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
                vm.Dispose();
                DataContext = null;
                vm = null;
            }
        }

        private void vm_CloseView(object sender, EventArgs e)
        {
            Close();
        }
    }
}
