using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;

namespace LordaTec
{
	/// <summary>
	/// Abstract class that provides the base properties of an image source 
	/// and has a primary abstract method hlad by the deriving classes getImage().
	/// </summary>
	public abstract class ImageSource : IImageSource
	{
        #region Fields

        private string name;
		private bool isImageSourceIndexed;

        protected bool padding = false;
        private int leftPixelPadding = 0;
        private int rightPixelPadding = 0;
        private int topPixelPadding = 0;
        private int bottomPixelPadding = 0;

        #endregion Fields

        #region Properties

        public string Name
		{
			get { return name; }
			set { name = value; }
		}

        public bool Padding
        {
            get { return padding; }
            set { padding = value; }
        }

        /// <summary>
        /// Values only take effect when Padding is true; getImage in each source checks the flag
        /// before padding.
        /// </summary>
        public void setPadding(int aLeftPixelPadding, int aRightPixelPadding, int aTopPixelPadding, int aBottomPixelPadding)
        {
            leftPixelPadding = aLeftPixelPadding;
            rightPixelPadding = aRightPixelPadding;
            topPixelPadding = aTopPixelPadding;
            bottomPixelPadding = aBottomPixelPadding;
        }

        protected Bitmap padBitamp(Bitmap anImage)
        {
            // A null input yields null, so callers can pass through a failed load unchanged.
            if (anImage != null)
            {
                // The padded copy keeps the source pixel format, except that indexed formats become
                // 32bpp ARGB because they cannot be drawn on; the border pixels are never drawn
                // and keep the new bitmap's initial contents.
                Bitmap tempBitmap = new Bitmap(
                    (anImage.Width + leftPixelPadding + rightPixelPadding),
                    (anImage.Height + topPixelPadding + bottomPixelPadding),
                    (anImage.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : anImage.PixelFormat);
                Graphics imageGraphics = Graphics.FromImage(tempBitmap);
                // Drawing at the left and top padding offsets leaves the right and bottom padding
                // as the remaining border. Example: a 640x480 image with 10 px on each side gives
                // a 660x500 bitmap.
                imageGraphics.DrawImage(anImage, leftPixelPadding, topPixelPadding, anImage.Width, anImage.Height);
                return tempBitmap;
            }
            return null;
        }

        public bool IsImageSourceIndexed
        {
            get { return isImageSourceIndexed; }
            set { isImageSourceIndexed = value; }
        }

        #endregion Properties

        #region Methods

        public abstract Bitmap getImage();
		
		#endregion Methods
	}
}
