using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ImageCaptureModule.ViewModels;
using ObvoTia.Helpers;

namespace ImageCaptureModule.Views
{
    /// <summary>
    /// Interaction logic for ImageCaptureWindow.xaml
    /// </summary>
    public partial class ImageCaptureWindow : ObvoTia.Controls.CysavelWindow
    {
        #region Constructors

        /// <summary>
        /// The window only really closes after the view model reports that the device API has shut
        /// down.
        /// </summary>
        public ImageCaptureWindow(int sampleId)
        {
            InitializeComponent();

            // Setup for closing
            Closing += ImageCaptureWindow_Closing;
            Closed += ImageCaptureWindow_Closed;

            ViewModel = new ImageCaptureWindowViewModel(sampleId);
            ViewModel.ReadyToClose += ViewModel_ReadyToClose;
        }  // Constructor

        #endregion  // Constructors

        #region Properties

        public ImageCaptureWindowViewModel ViewModel
        {
            get { return DataContext as ImageCaptureWindowViewModel; }
            set { DataContext = value; }
        }  // ViewModel

        #endregion  // Properties

        #region Methods

        #region Form Events

        /// <summary>
        /// Drop the handlers so the closed window keeps no subscriptions to itself.
        /// </summary>
        private void ImageCaptureWindow_Closed(object sender, EventArgs e)
        {
            Closing -= ImageCaptureWindow_Closing;
            Closed -= ImageCaptureWindow_Closed;
        }

        /// <summary>
        /// The first close request is always cancelled. Shutdown starts 250 ms later, and the real
        /// close comes from ReadyToClose.
        /// </summary>
        private void ImageCaptureWindow_Closing(object sender, CancelEventArgs e)
        {
            if (ViewModel != null)
            {
                // Allow for UI to refresh before closing
                DelayHelper.DelayActionAndStart(() => 
                {
                    ViewModel.Shutdown();
                }, TimeSpan.FromMilliseconds(250));
                
                e.Cancel = true;
            }
        }

        #endregion  // Form Events

        #region ViewModel Events

        /// <summary>
        /// Handles the ready to close event from the view model and actually closes the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewModel_ReadyToClose(object sender, EventArgs e)
        {
            // Detach this first. Otherwise the Close below would be cancelled again and start
            // another shutdown.
            Closing -= ImageCaptureWindow_Closing;

            Close();
        }  // ViewModel_ReadyToClose

        #endregion  // ViewModel Events

        #endregion  // Methods

    }  // Class ImageCaptureWindow
}  // Namespace ImageCaptureModule.Views
