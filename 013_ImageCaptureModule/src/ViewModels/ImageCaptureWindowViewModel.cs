/*
 * Owns one capture view model for a sample and connects it to CaptureManager. The device receives
 * the sample id as a fixed label plus the number, while the plain number is used to load
 * parameters and store images. Shutdown passes through to the capture, and the capture's
 * ReadyToClose is relayed once.
 */
using System;
using System.Threading.Tasks;

using RalreTra.ViewModels;

using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;
using LanviZa.Log;

using ImageCaptureModule.CaptureManagers;

namespace ImageCaptureModule.ViewModels
{
    public class ImageCaptureWindowViewModel : ViewModelBase
    {
        #region Constructors

        public ImageCaptureWindowViewModel(int sampleId)
        {
            SetupCaptureVM(sampleId);
        }  // Constructor

        #endregion  // Constructors

        #region Properties

        private int SampleId
        {
            get;
            set;
        }  // SampleId

        #endregion  // Properties

        #region Public Properties

        public ImageCaptureViewModel ImgCapture
        {
            get;
            private set;
        }  // ImgCapture

        #endregion  // Public Properties

        #region Public Methods

        public async Task Shutdown()
        {
            await ImgCapture.Shutdown();
        }  // Shutdown

        #endregion  // Public Methods

        #region Events

        public event EventHandler ReadyToClose;

        #endregion  // Events

        #region ViewModel Events

        /// <summary>
        /// Make sure view gets the ready to close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgCapture_ReadyToClose(object sender, EventArgs e)
        {
            if (ReadyToClose != null)
            {
                ReadyToClose(sender, e);
            }

            // Unhooked after the first relay, so any later ReadyToClose from the capture is not
            // passed on.
            ImgCapture.ReadyToClose -= ImgCapture_ReadyToClose;
        }

        #endregion  // ViewModel Events

        #region Processing

        private void SetupCaptureVM(int sampleId)
        {
            SampleId = sampleId;

            // Example: for sample 42 the device gets the fixed label followed by 42, while
            // SampleId keeps 42 for the CaptureManager calls.
            ImgCapture = new ImageCaptureViewModel(string.Format("FECPAKG2-{0}", sampleId), RequestSettingsAsync, CaptureCompleteAsync);
            ImgCapture.ReadyToClose += ImgCapture_ReadyToClose;
        }  // SetupCaptureVM

        private async Task<CaptureParameters> RequestSettingsAsync(LanviZaStatus status)
        {
            return await CaptureManager.Instance.LoadCaptureParameters(SampleId, status);
        }  // RequestSettingsAsync

        private async Task CaptureCompleteAsync()
        {
            // Runs from the capture's completion handler, so the start time, device status and
            // collected image paths are read after the capture has set them. The log file path is
            // passed along with them.
            await CaptureManager.Instance.StoreImages(SampleId, ImgCapture.CaptureStartTime, ImgCapture.DeviceStatus, ImgCapture.ImagePaths, MessageLog.Instance.LogFilePath());
        }  // CaptureCompleteAsync

        #endregion  // Processing

    }  // Class ImageCaptureWindowViewModel
}  // Namespace ImageCaptureModule.ViewModels        
