using System;
using System.Linq;
using System.Drawing;

namespace LanviZa
{
    /// <summary>
    /// API interface for  MeldatroScannerAPI
    /// </summary> 
    public interface ILanviZa : IDisposable
    {
        #region Actions related to interface

        /// <summary>
        /// Retreives data from MeldatroScanner
        /// </summary>
        MeldatroProperties Properties { get; set; } 

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        void TakeMeasurement();

        /// <summary>
        /// Get Status from MeldatroScanner. 
        /// </summary>
        /// <remarks>
        /// Replies with a Event Type GetStatusStarted and GetStatusFinished.
        /// </remarks>
        void Status();

        /// <summary>
        /// to close
        /// </summary>
        /// <remarks>
        /// Replies with a Event Type CloseStarted and CloseFinished.
        /// </remarks>
        void Close();  
        #endregion

        #region Event handlers
        /// <summary>
        /// Used to rais MeldatroEvent
        /// </summary>
        event MeldatroConstants.MeldatroEventHandler TheMeldatroEventHandler;
        #endregion

        #region TestHarnessStuff
        /// <summary>
        /// Implementations may reject these by throwing NotSupportedException; the simulation
        /// supports only AbortTakeMeasurement and the no-op EjectCassette.
        /// </summary>
        void AbortTakeMeasurement();

        void EjectCassette();

        void CalibrateSystem();

        void CaptureHotPixelImage();

        void AcceptCalibration();

        void HotPixelImageSave(System.Drawing.Bitmap anImage);

        bool HotPixelImageExists();

        System.Drawing.Bitmap HotPixelImageLoad();

        void GrabImagesAtTimes(TimeSpan interval, int accumulationCaptureCount, int reaccumulationCaptureCount);
        #endregion
    }
}
