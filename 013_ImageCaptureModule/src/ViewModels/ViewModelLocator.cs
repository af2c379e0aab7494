using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;

namespace ImageCaptureModule.ViewModels
{
    #region ViewModelLocator Class

    /// <summary>
    /// Class to allow to xaml designer to generalte sample data
    /// </summary>
    public class ViewModelLocator
    {
        #region Constructors

        public ViewModelLocator()
        {

        }  // Constructor
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns a new instance on every read. It is built with no sample id or callbacks, for
        /// designer sample data.
        /// </summary>
        public ImageCaptureViewModel ImageCaptureViewModel
        {
            get
            {
                return new ImageCaptureViewModel(null, null, null);
            }
        }  // ImageCaptureViewModel

        public ImageCaptureWindowViewModel ImageCaptureWindowViewModel
        {
            get
            {
                // Sample id 0 gives the capture view model the id "FECPAKG2-0".
                return new ImageCaptureWindowViewModel(0);
            }
        }  // ImageCaptureWindowViewModel

        #endregion  // Public Properties

    }  // Class ViewModelLocator

    #endregion  // ViewModelLocator Class
}  // Namespace ImageCaptureModule.ViewModels
