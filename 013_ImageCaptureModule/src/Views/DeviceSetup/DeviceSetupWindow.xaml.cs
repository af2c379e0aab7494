using System;
using System.Windows;
using System.ComponentModel;

using ImageCaptureModule.ViewModels;
using ImageCaptureModule.ViewModels.DeviceSetup;

namespace ImageCaptureModule.Views.DeviceSetup
{
    /// <summary>
    /// Interaction logic for DeviceSetupWindow.xaml
    /// </summary>
    public partial class DeviceSetupWindow : RalreTra.Controls.CysavelWindow
    {
        #region Fields

        private MicroiDetailViewModel vm;

        #endregion  // Fields

        #region Constructor

        /// <summary>
        /// Setup new window
        /// </summary>
        public DeviceSetupWindow()
        {
            InitializeComponent();
            // The view model is created on Loaded, not here, so vm stays null until the window has
            // loaded.
            Loaded += DeviceSetupWindow_Loaded;
            Closing += DeviceSetupWindow_Closing;
            Closed += DeviceSetupWindow_Closed;
        }  // Constructor

        #endregion  // Constructor

        #region Form Events

        /// <summary>
        /// Setup device detail view for the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceSetupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Create device detail view
            vm = new MicroiDetailViewModel();

            // Assign as data context
            vm.CloseView += vm_CloseView;
            DataContext = vm;
        }

        /// <summary>
        /// Every close is cancelled and handed to the view model. It shuts the device down and
        /// raises CloseView when done.
        /// </summary>
        private void DeviceSetupWindow_Closing(object sender, CancelEventArgs e)
        {
            vm.Closing();
            e.Cancel = true;
        }

        private void DeviceSetupWindow_Closed(object sender, EventArgs e)
        {
            Loaded -= DeviceSetupWindow_Loaded;
            Closing -= DeviceSetupWindow_Closing;
            Closed -= DeviceSetupWindow_Closed;

            // vm is only set once Loaded has run.
            if (vm != null)
            {
                vm.CloseView -= vm_CloseView;
            }
        }

        #endregion  // Form Events

        #region vm Events

        /// <summary>
        /// Close the form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void vm_CloseView(object sender, EventArgs e)
        {
            // Remove the Closing handler first so this close is not cancelled. BeginInvoke queues
            // the close on the window's dispatcher, whichever thread raised CloseView.
            Closing -= DeviceSetupWindow_Closing;
            Action close = () => { Close(); };
            Dispatcher.BeginInvoke(close);
        }  // vm_CloseView

        #endregion  // vm Events

    }  // Class DeviceSetupWindow
}  // Namespace ImageCaptureModule.Views.DeviceSetup
