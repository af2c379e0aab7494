/*
 * Each frame derives several colour-channel and grayscale images from the active camera's frame
 * and writes them into named scratch images, on a worker thread. ProcessNow wakes WorkerThread
 * through an AutoResetEvent. For each frame, WorkerThread resizes the table images to the camera
 * size if needed, locks every bitmap as 24-bit RGB, fills the scratch images, unlocks them and
 * notifies listeners and the parent. LockImages and UnlockImages must be called as a pair, because
 * imageDataList carries each image's BitmapData from one to the other, keyed by image name.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

using ElbeRen;
using ElbeRen.Interfaces;
using Image = ElbeRen.Image;
using ColorSpace = ElbeRen.ColorSpace;

namespace ApplicationController
{
	// Just running on the form's thread isn't enough to make this async
	// hence going with a helper thread

	public class ApplicationController
	{
		IController parentController;
		public event ApplicationControllerEventHandler applicationControllerEvent;
		protected ApplicationControllerEventArgs applicationEventArg;
		bool processingFrame;
		bool active;
        /// <summary>
        /// Maps each image name to the BitmapData returned by LockBits. Table and device images
        /// share one key space, so Hashtable.Add in LockImages throws if the two tables contain the
        /// same name.
        /// </summary>
        Hashtable imageDataList;
        private string activeCameraName;
        BitmapData camera;
         BitmapData scratch0;
         BitmapData scratch1;
         BitmapData scratch2;
         BitmapData scratch3;
         BitmapData scratch4;
         BitmapData scratch5;
         BitmapData scratch6;
        /// <summary>
        /// Prefix of the scratch image names; DoSomeProcessing looks up keys made by appending the
        /// digits 0 to 4 to it.
        /// </summary>
        private String STANDART_IMAGE_NAME;
        /// <summary>
        /// An AutoResetEvent releases one WaitOne per signal, so several ProcessNow calls made
        /// while a frame is being processed add up to just one more frame.
        /// </summary>
        private AutoResetEvent imageArrivedEvent;

		public ApplicationController()
		{
			imageDataList = new Hashtable();
			imageArrivedEvent = new AutoResetEvent(false);
		}

		public IController ParentController
		{
			get
			{
				return parentController;
			}
			set 
			{
				parentController = value;
				
				// Setting the parent also sets its soft camera directory, so a null value throws
				// here.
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
			get {return active;}
			set {active = value;}
		}
		public bool ProcessingFrame
		{
			get {return processingFrame;}
		}

		/// <summary>
		/// Peform the Application specific frame processing.
		/// </summary>
		private unsafe void DoSomeProcessing()
		{
            LockImages();
            //setting all them scratch images
            scratch0 = (BitmapData)imageDataList[STANDART_IMAGE_NAME + 0];
            scratch1 = (BitmapData)imageDataList[STANDART_IMAGE_NAME + 1];
            scratch2 = (BitmapData)imageDataList[STANDART_IMAGE_NAME + 2];
            scratch3 = (BitmapData)imageDataList[STANDART_IMAGE_NAME + 3];
            scratch4 = (BitmapData)imageDataList[STANDART_IMAGE_NAME + 4];

            // activeCameraName must match the Name of a device image, because that is the key
            // LockImages stored its BitmapData under.
            camera = (BitmapData)imageDataList[this.activeCameraName];

            // QW is the padding at the end of each row: the stride minus 3 bytes per pixel times
            // the width. For a width of 101, a row needs 303 bytes and the stride is 304, so QW =
            // 1. The scratch images are walked with the same QW, which depends on initialiseImages
            // giving them the camera's size and format.
            int QW = camera.Stride - camera.Width * 3;

            unsafe
            {
                byte* scratch0ptr = (byte*)scratch0.Scan0.ToPointer();
                byte* scratch1ptr = (byte*)scratch1.Scan0.ToPointer();
                byte* scratch2ptr = (byte*)scratch2.Scan0.ToPointer();
                byte* scratch3ptr = (byte*)scratch3.Scan0.ToPointer();
                byte* scratch4ptr = (byte*)scratch4.Scan0.ToPointer();

                MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "Image processing blue ");
                byte* cameraptr = (byte*)camera.Scan0.ToPointer();
                //filling the blue scratch image
                for (int i = 0; i < camera.Width * camera.Height; i++)
                {
                    *scratch1ptr = *cameraptr;
                    scratch1ptr += 3;
                    cameraptr += 3;
                    // After the last pixel of a row, both pointers skip the padding so that they
                    // start the next row together.
                    if ((i + 1) % camera.Width == 0) { scratch1ptr += QW; cameraptr += QW; }
                }

                MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "Image processing array ");
                cameraptr = (byte*)camera.Scan0.ToPointer();
                //filling the red scratch image with the green component
                for (int i = 0; i < camera.Width * camera.Height * 3; i += 3)
                {
                    // p turns a packed offset i, with 3 bytes per pixel and no padding, into a
                    // strided offset by adding QW for each complete row before it. With width 101
                    // and QW 1, i = 303 (the first pixel of row 1) gives p = 304.
                    int p = i + i / (camera.Width * 3) * QW;
                    // The 24bpp byte order is blue, green, red, so p+1 is the green byte and p+2
                    // is the red byte.
                    scratch4ptr[p + 1] = cameraptr[p + 1];
                }
                //filling the red scratch image with the blue component
                for (int i = 0; i < camera.Width * camera.Height * 3; i += 3)
                {
                    int p = i + i / (camera.Width * 3) * QW;
                    scratch4ptr[p] = cameraptr[p + 2];
                }
                
                MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "Image processing GBR ");
                 cameraptr = (byte*)camera.Scan0.ToPointer();
                for (int i = 0; i < camera.Width * camera.Height * 3; i += 3)
                {
                    int p = i + i / (camera.Width * 3) * QW;
                    // scratch0 receives the camera's green in its red byte and the camera's blue
                    // in its green byte; its blue byte is not written here.
                    scratch0ptr[p + 2] = cameraptr[p + 1];
                    scratch0ptr[p + 1] = cameraptr[p];
                    // This writes the camera's red into scratch4's green byte, overwriting the
                    // green copied in the first scratch4 loop.
                    scratch4ptr[p + 1] = cameraptr[p + 2];
                }

                MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "Image processing HSL ");

                //Apply gray scale
                 cameraptr = (byte*)camera.Scan0.ToPointer();
                 // A single RGB and HSL pair is reused for every pixel; RGB2HSL writes its result
                 // into hsl.
                 ColorSpace.RGB rgb = new ColorSpace.RGB();
                             ColorSpace.HSL hsl = new ColorSpace.HSL();
                    for (int i = 0; i < camera.Width * camera.Height; i++)
                    {
                        rgb.Red = *(cameraptr + 2);
                        rgb.Green = *(cameraptr + 1);
                        rgb.Blue = *(cameraptr);

                        ColorSpace.ColorConverter.RGB2HSL(rgb, hsl);

                        // The luminance is scaled by 255 and the cast drops the fraction; the same
                        // value goes into all three bytes, which gives gray.
                        byte grayColour = (byte)(hsl.Luminance * 255);

                        *(scratch3ptr + 2) = grayColour;
                        *(scratch3ptr + 1) = grayColour;
                        *(scratch3ptr) = grayColour;

                        scratch3ptr += 3;
                        cameraptr += 3;
                        if ((i + 1) % camera.Width == 0) { scratch3ptr += QW; cameraptr += QW; }
                    }


                    MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "Image processing Red ");
                      cameraptr = (byte*)camera.Scan0.ToPointer();
                //apply the red filter
                    for (int i = 0; i < camera.Height; i++)
                    {
                        // This is the same row walk as the single-index loops, with the padding
                        // skip moved after the inner loop; only scratch2's red byte is written.
                        for (int x = 0; x < camera.Width; x++)
                        {
                            *(scratch2ptr + 2) = *(cameraptr + 2);

                            scratch2ptr += 3;
                            cameraptr += 3;
                        }
                        scratch2ptr += QW;
                        cameraptr += QW;

                    }
               


            }
            UnlockImages();
		}

		public void WorkerThread()
		{
			// The loop checks active only after a wakeup, so stopping needs active set to false
			// and then a ProcessNow. If active is false when the thread starts, it returns at
			// once.
			while(active)
			{
				imageArrivedEvent.WaitOne();
				// active is checked again after waking, so the signal sent to stop the thread does
				// not process a frame.
				if(active)
				{
					while(processingFrame)					// leftovers from the previous frame
						Thread.Sleep(10);
					// The first frame always sizes the images. After that they are resized only
					// when the active camera's image no longer matches the cached size.
					if(firstTime == true)
					{
						// Do initialisation processing here
						initialiseImages();
						firstTime = false;	
					}
                    else if (((Image)parentController.DeviceImageTable[activeCameraName]).Size != this.size)
                    {
                        //new camera selected with different dimensions - reinitialise the images.
                        initialiseImages();
                    }
					startProcessingFrame();
					// Lock the image data
					// call a routine to perform the applications processing
					DoSomeProcessing();
					// unlock the image data
					
					FireImagesChanged();
					FinishedProcessingFrame();
					// The parent is told only after the image-changed notifications and the
					// finished event have been raised.
					parentController.ProcessingFinished();
				}
			}

		}
			
		public void ProcessNow()
		{
			imageArrivedEvent.Set();
		}

		public void startProcessingFrame()
		{
			processingFrame = true;
			applicationEventArg = new ApplicationControllerEventArgs();
			applicationEventArg.EventType = "Information";
			applicationEventArg.EventName= "Processing started";
			FireApplicationEvent(applicationEventArg);
		}
		public void FinishedProcessingFrame()
		{
			processingFrame = false;
			applicationEventArg = new ApplicationControllerEventArgs();
			applicationEventArg.EventType = "Information";
			applicationEventArg.EventName= "Processing finished";
			FireApplicationEvent(applicationEventArg);
		}
		
		protected virtual void FireApplicationEvent(ApplicationControllerEventArgs e)
		{
            ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Verbose, "ApplicationEvent " + e.EventName);
			// The null check makes raising the event with no subscribers a no-op.
			if(this.applicationControllerEvent != null)
				applicationControllerEvent(this,e);
		}
		private bool firstTime=true;
		private Size size= Size.Empty;
		/// <summary>
		/// Initialise/re-initialise images
		/// All space is assumed to be the same until such time as a frame arrives with different dimensions.
		/// </summary>
		private void initialiseImages()
		{
			lock(parentController.ImageTable.Values.SyncRoot)
			{
                // The target size comes from the active camera's device image. Only ImageTable
                // images are resized; device images keep their own bitmaps.
                size = ((Image)parentController.DeviceImageTable[activeCameraName]).Size;
				
				foreach(Image temp in parentController.ImageTable.Values)
				{
					if(temp.Size != size)
					{
                        // A new blank bitmap replaces the old one, so its earlier pixels are not
                        // carried over.
                        temp.BitmapImage = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
					}
				}
			}
		}
		/// <summary>
		/// lock all the images within the image table
		/// Remember to call unlockimages !!!!
		/// </summary>
		private void LockImages()
		{
			imageDataList.Clear();
			lock(parentController.ImageTable.SyncRoot)
			{
				foreach (Image temp in parentController.ImageTable.Values)
				{
					// Each image is locked over its full area for ReadWrite in 24bpp format. These
					// locks stay held until UnlockImages releases them.
					BitmapData data = temp.BitmapImage.LockBits(new Rectangle(0, 0, temp.Width, temp.Height),ImageLockMode.ReadWrite,PixelFormat.Format24bppRgb);
					imageDataList.Add(temp.Name,data);
				}
                foreach (Image temp in parentController.DeviceImageTable.Values)
                {
                    BitmapData data = temp.BitmapImage.LockBits(new Rectangle(0, 0, temp.Width, temp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    imageDataList.Add(temp.Name, data);
                }
			}
		}

		/// <summary>
		/// unlock all the images within the image table
		/// </summary>
		private void UnlockImages()
		{
			// Unlocks table images and the device images locked in LockImages.
			lock(parentController.ImageTable.SyncRoot)
			{
				foreach (Image temp in parentController.ImageTable.Values)
				{
					// Each image's BitmapData is found again by name, so the tables must not
					// change between LockImages and UnlockImages.
					BitmapData data =(BitmapData) imageDataList[temp.Name];
					temp.BitmapImage.UnlockBits(data);
				}
				foreach (Image temp in parentController.DeviceImageTable.Values)
				{
					BitmapData data =(BitmapData) imageDataList[temp.Name];
					temp.BitmapImage.UnlockBits(data);
				}
			}
		}
		/// <summary>
		/// Tell ImageViewers and other interest parties that they can update their display
		/// of tne bitmaps
		/// </summary>
		private void FireImagesChanged()
		{
			lock(parentController.ImageTable.Values.SyncRoot)
			{
				foreach(Image temp in parentController.ImageTable.Values)
				{
					// Only ImageTable images are notified; device images are not.
					temp.FireImageChanged();
				}
			}			
		}
	}
}
