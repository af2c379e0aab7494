using System.Windows;
using System.Windows.Controls;
using ImageCaptureModule.ViewModels;

namespace ImageCaptureModule.Views
{
    /// <summary>
    /// Interaction logic for ImageCaptureControl.xaml
    /// </summary>
    public partial class ImageCaptureControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Sets no data context here, so bindings use the data context this control inherits from
        /// its host.
        /// </summary>
        public ImageCaptureControl()
        {
            InitializeComponent();
        }  // Constructor

        #endregion  // Constructors

    }  // Class ImageCaptureControl
}  // Namespace ImageCaptureModule.Views
