using System;
using System.Linq;
using ElbeRen;

namespace LanviZa
{
    /// <summary>
    /// API implementation for interface ILanviZa for MeldatroScannerAPI
    /// </summary>
    public abstract class LanviZaBase : ILanviZa
    {
        #region variables
        /// <summary>
        /// Implementations read the wait times from this object at the moment they use them, so
        /// replacing it in the middle of a measurement changes the waits that follow.
        /// </summary>
        public virtual MeldatroProperties Properties { get { return this.properties; } set { this.properties = value; } }
       
        /// <summary>
        /// settings of the device.
        /// </summary>
        protected MeldatroProperties properties = MeldatroProperties.GetDefault();

        /// <summary>
        /// thread lock oBject to wrap provate event data
        /// </summary>
        private readonly Object eventLockApi = new Object();
        #endregion
        
        #region Actions - Interface
        /// <summary>
        /// Handle MeldatroScanner measurement
        /// </summary>
        public abstract void TakeMeasurement();

        /// <summary>
        /// Handle MeldatroScanner aborting occuring
        /// </summary>
        public abstract void AbortTakeMeasurement();

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract void EjectCassette();

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract void CalibrateSystem();

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract void CaptureHotPixelImage();

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract void AcceptCalibration();

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract void HotPixelImageSave(System.Drawing.Bitmap anImage);

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract bool HotPixelImageExists();

        /// <summary>
        /// Handle MeldatroScanner event occurrences
        /// </summary>
        public abstract System.Drawing.Bitmap HotPixelImageLoad();

        #endregion   

        #region Actions We Handle

        public abstract void GrabImagesAtTimes(TimeSpan interval, int accumulationCaptureCount, int reaccumulationCaptureCount);

        /// <summary>
        /// Get Status from MeldatroScanner. 
        /// </summary>
        public abstract void Status();

        /// <summary>
        /// to close
        /// </summary> 
        public abstract void Close();
        #endregion

        #region Event Handlers
        /// <summary>
        /// Subscribers to the device events
        /// </summary>
        private MeldatroConstants.MeldatroEventHandler meldatroEventHandler;

        public virtual event MeldatroConstants.MeldatroEventHandler TheMeldatroEventHandler
        {
            add
            {
                lock (this.eventLockApi)
                {
                    // Removing the handler first means a handler that subscribes twice is stored
                    // only once and is called once per event.
                    this.meldatroEventHandler -= value;
                    this.meldatroEventHandler += value;
                }
            }
            remove
            {
                lock (this.eventLockApi)
                {
                    this.meldatroEventHandler -= value;
                }
            }
        }

        /// <summary>
        /// Just rasies event
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnMeldatroEventHandler(MeldatroEventArgs args)
        {
            if (args.EventType != MeldatroConstants.EventTypes.CloseFinished)
            {
                ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "API MeldatroEvent: " + args);
            }
            // The delegate is copied to a local first, so an unsubscribe on another thread cannot
            // leave it null between the check and the call.
            MeldatroConstants.MeldatroEventHandler handler = this.meldatroEventHandler;
            if (handler != null)
            {
                // Handlers run on whichever thread raised the event. An exception from a handler
                // is passed back to that thread, and any handlers after it are not called.
                handler(this, args);
            }
        }
        #endregion

        #region IDisposable Members

        public abstract void Dispose();
       
        #endregion
    }
}
