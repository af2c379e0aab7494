using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Threading;

using ElbeRen;
using ElbeRen.Interfaces;
using ElbeRen.IO;
using ElbeRen.ColorSpace;

using Image = ElbeRen.Image;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;

namespace ApplicationController
{
    /// <summary>
    /// Application controller that processes camera images and reacts to trigger events.
    /// </summary>
    public class SealsApplicationController : IApplicationController
    {
        // the parent controller
        private IController parentController = null;
        public event ApplicationControllerEventHandler applicationControllerEvent;

        /// <summary>
        /// event arguments for the event that an object of this class can fire
        /// </summary>
        protected ApplicationControllerEventArgs applicationEventArg;


        #region attributes

        /// <summary>
        /// is processing a frame or not
        /// </summary>
        private bool processingFrame = false;

        /// <summary>
        /// marks whether the module is active or not
        /// </summary>
        private bool active = false;

        /// <summary>
        /// Imagelist, every image that is loaded to the application has an 
        /// entry in this table.
        /// <image tablename, imagedata>
        /// </summary>
        private Hashtable imageDataList;


        /// <summary>
        /// The name of the active camera image
        /// </summary>
        private string activeCameraName;

        /// <summary>
        /// This holds the locked data of the active camera image during DoSomeProcessing.
        /// </summary>
        private BitmapData camera = null;
        private BitmapData scratch0 = null;
        private BitmapData scratch1 = null;
        private BitmapData scratch2 = null;
        private BitmapData scratch3 = null;
        private BitmapData scratch4 = null;
        private BitmapData scratch5 = null;
        private BitmapData scratch6 = null;

        private String STANDART_IMAGE_NAME;




        private AutoResetEvent imageArrivedEvent;
        private UltraSonicSwitch ultraSonicSwitch;

        #endregion attributes

        private bool firstTime = true;
        private Size size = Size.Empty;

        /// <summary>
        /// Creates the controller and starts the ultrasonic switch.
        /// </summary>
        public SealsApplicationController()
        {

            imageDataList = new Hashtable();
            imageArrivedEvent = new AutoResetEvent(false);
            ultraSonicSwitch = new UltraSonicSwitch();
            ultraSonicSwitch.ParentApplication = this;
            addEventListners();
            // Measuring starts inside the constructor, so triggers can arrive before
            // ParentController has been set.
            ultraSonicSwitch.StartMeassureing();
        }

        /// <summary>
        /// Add an Event listener to a module
        /// </summary>
        private void addEventListners()
        {

            // The controller listens to its own event. A "Trigger received" event sent through
            // FireApplicationEvent leads to an image grab.
            applicationControllerEvent += new ApplicationControllerEventHandler(applicationControllerEventHappened);

        }

        /// <summary>
        /// Event Handler for applicationControllerEventHappened Event
        /// </summary>
        /// <param name="sender">
        /// A <see cref="System.Object"/> The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// A <see cref="ElbeRen.ApplicationControllerEventArgs"/> Events arguments.
        /// </param>
        private void applicationControllerEventHappened(object sender, ApplicationControllerEventArgs e)
        {
            
            // Triggers that arrive before ParentController is assigned are ignored.
            if (e.EventName == "Trigger received" && parentController != null && parentController.ActiveCameraName != null)
            {
                
                parentController.GrabImage(parentController.ActiveCameraName);

            }
            
        }

        private void removeEventListner()
        {
            // Removing a new delegate instance still works, because delegates compare equal when
            // they have the same target and method.
            applicationControllerEvent -= new ApplicationControllerEventHandler(applicationControllerEventHappened);
        }

        public IController ParentController
        {
            get { return parentController; }
            set
            {
                parentController = value;
                // This runs on every assignment, so the value given must not be null.
                parentController.setSoftCamDir("c://");
                
            }

        }

        public string ActiveCameraName
        {
            get { return activeCameraName; }
            set { activeCameraName = value; }
        }

        public string Standart_Image_Name
        {
            get { return STANDART_IMAGE_NAME; }
            set { STANDART_IMAGE_NAME = value; }
        }


        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }

        #region public methods
        public bool ProcessingFrame
        {
            get
            {
                return processingFrame;
            }
        }

        private unsafe void DoSomeProcessing()
        {


            // The scratch and camera lookups below need the entries that LockImages fills. The
            // keys are the standard image name followed by 0 to 4. UnlockImages at the end
            // releases the same entries.
            LockImages();
            // The cast gives null if the key is missing, and the Scan0 access below then throws.
            scratch0 = (BitmapData)imageDataList[(STANDART_IMAGE_NAME + 0.ToString())];
            scratch1 = (BitmapData)imageDataList[(STANDART_IMAGE_NAME + 1.ToString())];
            scratch2 = (BitmapData)imageDataList[(STANDART_IMAGE_NAME + 2.ToString())];
            scratch3 = (BitmapData)imageDataList[(STANDART_IMAGE_NAME + 3.ToString())];
            scratch4 = (BitmapData)imageDataList[(STANDART_IMAGE_NAME + 4.ToString())];
            camera = (BitmapData)imageDataList[activeCameraName];
            // Bytes added at the end of each row to reach the stride. For example, width 101 gives
            // 303 pixel bytes; a stride of 304 leaves a padding of 1. The loops below use it to
            // skip to the next row.
            int padding = camera.Stride - (camera.Width * 3);

            // Get the address of the first line.

            byte* scratch0ptr = (byte*)scratch0.Scan0.ToPointer();
            byte* scratch1ptr = (byte*)scratch1.Scan0.ToPointer();
            byte* scratch2ptr = (byte*)scratch2.Scan0.ToPointer();
            byte* scratch3ptr = (byte*)scratch3.Scan0.ToPointer();
            byte* scratch4ptr = (byte*)scratch4.Scan0.ToPointer();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING_MESSAGE, "Image processing blue ");
            byte* imageData = (byte*)camera.Scan0.ToPointer();
            // This walks Width*Height pixels and skips the row padding after each row. It copies each
            // blue byte (24bpp pixels are stored B,G,R) into the first byte of a scratch1 pixel.
            // The other two bytes of each scratch1 pixel are not written.
            for (int i = 0; i < (camera.Width * camera.Height); i++)
            {
                *scratch1ptr = *imageData;
                scratch1ptr += 3;
                imageData += 3;
                if ((i + 1) % camera.Width == 0) { scratch1ptr += padding; imageData += padding; }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING_MESSAGE, "Image processing array ");
            imageData = (byte*)camera.Scan0.ToPointer();
            // Each step i moves 3 bytes, one pixel. This puts the green byte into the middle byte
            // of scratch4.
            for (int i = 0; i < (camera.Width * camera.Height) * 3; i = i + 3)
            {
                int j = i + (i / (camera.Width * 3)) * padding;
                scratch4ptr[j + 1] = imageData[j + 1];
            }
            // This puts the red byte into the first byte of scratch4.
            for (int i = 0; i < (camera.Width * camera.Height) * 3; i = i + 3)
            {
                int j = i + (i / (camera.Width * 3)) * padding;
                scratch4ptr[j] = imageData[j + 2];
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING_MESSAGE, "Image processing GBR ");
            imageData = (byte*)camera.Scan0.ToPointer();
            // This runs after the loop above, so the middle byte of scratch4 ends up holding red
            // and the green written earlier is replaced. Moving this loop earlier would change
            // what scratch4 holds.
            for (int i = 0; i < (camera.Width * camera.Height) * 3; i = i + 3)
            {
                int j = i + (i / (camera.Width * 3)) * padding;
                scratch0ptr[j + 2] = imageData[j + 1];
                scratch0ptr[j + 1] = imageData[j];
                scratch4ptr[j + 1] = imageData[j + 2];
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING_MESSAGE, "Image processing HSL ");
            imageData = (byte*)camera.Scan0.ToPointer();

            RGB rgb = new RGB();
            HSL hsl = new HSL();
            for (int i = 0; i < (camera.Width * camera.Height); i++)
            {
                // Red is at offset 2 because GDI+ 24bpp pixels are laid out blue, green, red.
                rgb.Red = *(imageData + 2);
                rgb.Green = *(imageData + 1);
                rgb.Blue = *imageData;
                ColorConverter.RGB2HSL(rgb, hsl);

                // Luminance is scaled to a byte and the fraction is dropped, so 0.5 becomes 127.
                byte L = (byte)(hsl.Luminance * 255);

                //process rgb pixel (r,g,b) 
                *(scratch3ptr + 2) = L;
                *(scratch3ptr + 1) = L;
                *scratch3ptr = L;
                scratch3ptr += 3;
                imageData += 3;
                if ((i + 1) % camera.Width == 0) { scratch3ptr += padding; imageData += padding; }

            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING_MESSAGE, "Image processing Red ");
            imageData = (byte*)camera.Scan0.ToPointer();
            // This one steps row by row and skips the padding after each
            // row. Only byte 2 (red) of each scratch2 pixel is written.
            for (int y = 0; y < camera.Height; y++)
            {
                for (int x = 0; x < camera.Width; ++x)
                {
                    *(scratch2ptr + 2) = *(imageData + 2);
                    ++scratch2ptr; ++scratch2ptr; ++scratch2ptr;
                    ++imageData; ++imageData; ++imageData;
                }

                scratch2ptr += padding;
                imageData += padding;
            }

            UnlockImages();

        } // void DoSomeProcessing()


        public void WorkerThread()
        {

            while (active)
            {
                // This blocks until ProcessNow sets the event. The AutoResetEvent lets one waiter
                // through and then resets itself. A Set with no waiter is kept for the next
                // WaitOne, and several Sets before a wait count as one.
                imageArrivedEvent.WaitOne();
                // Active is checked again after waking. If Active was cleared before ProcessNow,
                // the loop ends without reporting ProcessingFinished.
                if (active)
                {
                    // Camera events other than a grab also wake the worker; a frame is processed
                    // only once the active camera's image holds a bitmap.
                    Image cameraImage = (Image)parentController.DeviceImageTable[activeCameraName ?? ""];
                    if (cameraImage != null && cameraImage.BitmapImage != null)
                    {
                        // The scratch images take the camera image's size before the first frame
                        // and whenever the camera size changes.
                        if (firstTime || cameraImage.Size != size)
                        {
                            initialiseImages();
                            firstTime = false;
                        }
                        startProcessingFrame();
                        DoSomeProcessing();
                        FireImagesChanged();
                        FinishedProcessingFrame();
                    }
                    if (active)
                    {
                        parentController.ProcessingFinished();
                    }

                }

            }

        }

        /// <summary>
        /// processes current frame without synchronising with the camera thread.
        /// </summary>
        public void ProcessNow()
        {
            // This wakes WorkerThread. StopNow also calls it to release a thread that is blocked
            // in WaitOne.
            imageArrivedEvent.Set();
        }

        /// <summary>
        /// Starts processing the current frame. Should be followed by FinishedProcessingFrame().
        /// </summary>
        public void startProcessingFrame()
        {
            // mark the application as busy processing a frame
            processingFrame = true;

            // fire a ApplicationControllerEvent that processing started
            applicationEventArg = new ApplicationControllerEventArgs();
            applicationEventArg.EventType = "Information";
            // This name differs from "Trigger received", so the controller's own handler does
            // nothing with it.
            applicationEventArg.EventName = "Processing started";

            FireApplicationEvent(applicationEventArg);

        }

        /// <summary>
        /// Stops processing the current frame
        /// </summary>
        public void FinishedProcessingFrame()
        {
            // mark the application as not busy processing a frame
            processingFrame = false;

            // fire a ApplicationControllerEvent that processing finished
            applicationEventArg = new ApplicationControllerEventArgs();
            applicationEventArg.EventType = "Information";
            // This name is likewise ignored by the trigger handler.
            applicationEventArg.EventName = "Processing finished";

            FireApplicationEvent(applicationEventArg);

        }

        #endregion public methods

        #region accesor

        private void initialiseImages()
        {
            ICollection Images = parentController.ImageTable.Values;
            lock((Images.SyncRoot))
            {
                    // The target size is taken from the active camera's device image. Any
                    // ImageTable image of a different size gets a new blank 24bpp bitmap, so its
                    // previous content is lost.
                    size = ((Image)parentController.DeviceImageTable[activeCameraName]).Size;
                    foreach (Image currentImage in Images)
                        {

                            if (currentImage.Size != size)
                            {
                            currentImage.BitmapImage = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
                            }
                        }
            }



        }

        private void LockImages()
        {
            BitmapData currentImageData;
            // Entries from the previous lock are dropped, so only the bitmaps locked now are in
            // the list.
            imageDataList.Clear();
           
            lock((parentController.ImageTable.SyncRoot))
            {
                foreach (Image currentImage in parentController.ImageTable.Values)
                {
              
                    currentImageData = currentImage.BitmapImage.LockBits(
                                    new Rectangle(0, 0, currentImage.Width, currentImage.Height),
                                    ImageLockMode.ReadWrite,
                                    PixelFormat.Format24bppRgb);
                    // Hashtable.Add throws if the name is already present. Names must be unique
                    // across both ImageTable and DeviceImageTable.
                    imageDataList.Add(currentImage.Name, currentImageData);
                }
                foreach (Image currentImage in parentController.DeviceImageTable.Values)
                {

                    currentImageData = currentImage.BitmapImage.LockBits(
                                    new Rectangle(0, 0, currentImage.Width, currentImage.Height),
                                    ImageLockMode.ReadWrite,
                                    PixelFormat.Format24bppRgb);
                    // Device images share the same list as ImageTable images, so the camera image
                    // is looked up by its name.
                    imageDataList.Add(currentImage.Name, currentImageData);
                }
            
            }

        }

        /// <summary>
        /// Unlock all images, only when object has been locked, this handles the image
        /// data list
        /// </summary>
        private void UnlockImages()
        {
            lock ((parentController.ImageTable.SyncRoot))
            {
                // foreach currently available image
                foreach (Image currentImage in parentController.ImageTable.Values)
                {
                   
                    // The BitmapData is found by image name. The tables must hold the same images
                    // that LockImages locked, or the lookup will not match the locked data.
                    currentImage.BitmapImage.UnlockBits( (BitmapData)imageDataList[currentImage.Name]);
                    // unlock
                    

                }
                foreach (Image currentImage in parentController.DeviceImageTable.Values)
                {
                    currentImage.BitmapImage.UnlockBits((BitmapData)imageDataList[currentImage.Name]);
                }
            }

        } // void UnlockImages()

        /// <summary>
        /// Fires the ImageChanged() event for all available images.
        /// </summary>
        private void FireImagesChanged()
        {
            ICollection Images = parentController.ImageTable.Values;


            lock ((Images.SyncRoot))
            {

                foreach (Image currentImage in Images)
                {
                    currentImage.FireImageChanged();
                }

            }
        } // void FireImagesChanged()

        /// <summary>
        /// Fires an ApplicationController event
        /// </summary>
        /// <param name="e">eventdata</param>
        public void FireApplicationEvent(ApplicationControllerEventArgs e)
        {
            // Print this event to the debug message handler.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.WARNING_MESSAGE, "ApplicationEvent " + e.EventName);

            // Fire the event.
            if (applicationControllerEvent != null)
            {
                // The event is raised synchronously, so handlers, including the grab on trigger,
                // run on the caller's thread before this returns.
                applicationControllerEvent(this, e);
            }
        }

        /// <summary>
        /// Stops the ultrasonic switch, releases the worker thread and removes the event listener.
        /// </summary>
        public void StopNow()
        {

            // The order matters. The sensor is stopped first so no new triggers arrive. Then the
            // worker is woken, and the handler is detached last.
            ultraSonicSwitch.StopMeassureing();
            ProcessNow();
            removeEventListner();
        }

        #endregion
    } // class SealsApplicationController
}
