/*
 * Holds a named Bitmap together with its source device and file name, and raises imageEvent when
 * told that the image changed. Every read and write of the bitmap field happens inside lock(this),
 * and replacing the bitmap disposes the previous one. Clone makes a new Image with a cloned Bitmap
 * and copied names, but without the event subscribers.
 */
using System;

namespace ElbeRen
{
    public class Image : ICloneable
    {

        public event ImageEventHandler imageEvent;
        protected ImageEventArgs imageEventArg;

        private System.Drawing.Bitmap bitmapImage = null;

        private string imagingDevice = "";
        private String name = "";
        private String fileName = "";




        public Image(string imagingDevice, String fileName)
        {
            this.imagingDevice = imagingDevice;
            this.fileName = fileName;

        }

        /// <summary>
        /// No bitmap is set here, so Width, Height and Size report 0 and Size.Empty until one is
        /// assigned.
        /// </summary>
        public Image(String aName)
        {
            Name = aName;
        }

        public Image() { }
        /// <summary>
        /// The Bitmap is stored, not copied. A later BitmapImage assignment disposes it, so the
        /// caller's reference becomes unusable at that point.
        /// </summary>
        public Image(System.Drawing.Bitmap anBMPImage)
        {
            lock (this)
            {
                bitmapImage = anBMPImage;
            }
        }




        public String ImagingDevice
        {
            get
            {
                return imagingDevice;
            }
            set
            {
                imagingDevice = value;
            }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public int Height
        {
            get
            {
                lock (this)
                {
                    if (bitmapImage != null)
                    {
                        return bitmapImage.Height;
                    }
                    else
                    {
                        return 0;
                    }
                }

            }
        }

        public int Width
        {
            get
            {

                lock (this)
                {
                    if (bitmapImage != null)
                    {
                        return bitmapImage.Width;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }




        public System.Drawing.Size Size
        {
            get
            {
                lock (this)
                {
                    if (bitmapImage != null)
                    {
                        return bitmapImage.Size;
                    }
                    else
                    {
                        return System.Drawing.Size.Empty;
                    }
                }

            }
        }



        /// <summary>
        /// The lock covers only fetching the reference, and the caller then uses the shared Bitmap
        /// outside it.
        /// </summary>
        public System.Drawing.Bitmap BitmapImage
        {
            get
            {
                lock (this)
                {
                    return bitmapImage;
                }

            }
            set
            {
                lock (this)
                {
                    // Anyone still holding the previous Bitmap from the getter now holds a
                    // disposed object.
                    if (bitmapImage != null) { bitmapImage.Dispose(); this.bitmapImage = null; }
                    bitmapImage = value;
                }
            }
        }



        public void FireImageChanged()
        {
            // EventTime is stamped by the NorrotraEvent constructor at this point.
            ImageEventArgs args = new ImageEventArgs();
            args.EventName = ImageEventArgs.IMAGE_EVENT_NAME_IMAGE_CHANGED;
            FireImageEvent(args);
        }

        protected virtual void FireImageEvent(ImageEventArgs e)
        {

            // if there is something assigned to the event then execute it
            if (imageEvent != null)
            {
                // EventImageName is filled only when there are subscribers, just before they are
                // invoked.
                e.EventImageName = name;
                imageEvent(this, e);
            }


        }

        public override string ToString()
        {
            // Example: Name "cam" with a 640x480 bitmap gives "cam ( 640x480)".
            string reString = Name + " ( " + Width.ToString() + "x" + Height.ToString() + ")";
            return reString;
        }

        public virtual object Clone()
        {
            // A fresh Image starts with no imageEvent subscribers, so handlers are not carried
            // over to the copy.
            Image clonedImage = new Image();

            if (BitmapImage == null)
            { clonedImage.BitmapImage = null; }
            else
            { clonedImage.BitmapImage = (System.Drawing.Bitmap)BitmapImage.Clone(); }
            // String.Clone returns the same instance, so these lines copy references to immutable
            // strings.
            clonedImage.FileName = (string)fileName.Clone();
            clonedImage.Name = (string)name.Clone();
            clonedImage.imagingDevice = (string)imagingDevice.Clone();            
            return clonedImage;
        }


    }
}
