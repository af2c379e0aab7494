/*
 * Lets the view model decide when this device setup window closes. Each close attempt is cancelled
 * and passed to the view model's Closing. When the view model raises CloseView, the cancelling
 * handler is removed and Close is queued again; Closed then detaches every handler.
 */
using ImageCaptureLibrary.DataLayer;
using ImageCaptureLibrary.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ImageCaptureLibrary.DeviceSetup
{
    /// <summary>
    /// Interaction logic for DeviceSetupWindow.xaml
    /// </summary>
    public partial class DeviceSetupWindow : RalreTra.Controls.CysavelWindow
    {
       private MicroiDetailViewModel vm;
        public DeviceSetupWindow()
        {
            InitializeComponent();
            Loaded += DeviceSetupWindow_Loaded;
            Closing += DeviceSetupWindow_Closing;
            Closed += DeviceSetupWindow_Closed;
        }

        void DeviceSetupWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= DeviceSetupWindow_Loaded;
            Closing -= DeviceSetupWindow_Closing;
            Closed -= DeviceSetupWindow_Closed;
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
            }
        }

        void DeviceSetupWindow_Closing(object sender, CancelEventArgs e)
        {
          vm.Closing();
          // Cancelling keeps the window open until the view model raises CloseView.
          e.Cancel = true;
        }

        void DeviceSetupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new MicroiDetailViewModel();
          vm.CloseView += new EventHandler(vm_CloseView);

          DataContext = vm;
          

        }

        void vm_CloseView(object sender, EventArgs e)
        {
            // Removing this handler first stops the queued Close from being cancelled again.
            Closing -= DeviceSetupWindow_Closing;
            Action close = Close;
            // BeginInvoke queues Close, so it runs after the CloseView event returns.
            Dispatcher.BeginInvoke(close, null);
        }
    }
}
