/*
 * Turns each pixel of a 24bpp RGB bitmap into the byte that ValueLookup holds for its V value from
 * ColorConverter.RGB2V. The results go into a new 8bpp indexed bitmap, which receives its palette
 * from ImageHelper.SetGrayscalePalette before it is locked. ValueLookup must be set before Apply,
 * which walks every pixel row by row.
 */
using System;
using Interfaces;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen.ColorSpace;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;

namespace ImageProcessing.ColorFilter
{
    public class ValueFilter
    {
        #region localVariables

        private LookUpTable valueLookup;
		
		#endregion
        public ValueFilter()
        { }
		public ValueFilter(LookUpTable valueLookup)
		{
			this.valueLookup=valueLookup;
		}

        public LookUpTable ValueLookup
		{
			get {return valueLookup;}
			set {valueLookup=value;}
		}


        /// <summary>
        /// takes as input a RGB image and extracts the V channel
        /// </summary>
        /// <param name="srcImg"></param>
        /// <returns></returns>
        unsafe public Bitmap Apply(Bitmap srcImg)
        {
            // Other formats raise ArgumentException before any lock is taken.
            if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
            {
                throw (new ArgumentException());
            }
            int w = srcImg.Width;
            int h = srcImg.Height;
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            Bitmap dstImg = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            ImageHelper.SetGrayscalePalette(dstImg);
            BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            // Padding at the end of each source row; for w=5 a 24bpp row uses 15 of its 16 stride
            // bytes, so 1 byte is skipped.
            int dstOffset = srcData.Stride - w * 3;//4-byte alignment
            int dstStride = dstData.Stride;
            int dstOffsetPix = dstStride - w;
            double value;
            byte* src = (byte*)srcData.Scan0.ToPointer();
            byte* dst = (byte*)dstData.Scan0.ToPointer();
            for (int y = 0; y < h; ++y)
            {
                for (int x = 0; x < w; ++x, src += 3, ++dst)
                {
                    // The byte cast drops any fraction before the lookup, so the table needs an
                    // entry for every byte index the cast can produce.
                    value = ColorConverter.RGB2V(src[2], src[1], src[0]);
                    *dst = valueLookup.valueAt((byte)value);
                }
                src += dstOffset;
                dst += dstOffsetPix;
            }
            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);
            return dstImg;
        }
        #region methods
        #endregion
    }
}
