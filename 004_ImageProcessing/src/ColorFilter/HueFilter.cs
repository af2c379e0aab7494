/*
 * Turns each pixel of a 24bpp RGB bitmap into one byte, found by looking up its hue in a
 * LookUpTable, and writes these bytes into a new 8bpp indexed bitmap of the same size. When
 * MaskIndexRGB is set, only the pixels its offsets name are converted, each to the place MaskIndex
 * gives. Otherwise every pixel is converted row by row. HueLookup must be set before Apply is
 * called.
 */
using System;
using Interfaces;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen.ColorSpace;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;


namespace ImageProcessing.ColorFilter
{
    public class HueFilter : IFilter
    {
        #region localVariables

        /// <summary>
        /// Indexed by the hue clamped to 0..359, so it needs at least 360 entries.
        /// </summary>
        private LookUpTable hueLookup;
		private Bitmap mask;
		
		// Mask processing indices
		private int[] maskIndexRGB;
		/// <summary>
		/// Byte offsets into the locked 8bpp destination, read in step with MaskIndexRGB, whose
		/// entries are the byte offsets of a pixel's blue byte in the locked 24bpp source.
		/// </summary>
		private int[] maskIndex;
		
		#endregion

		#region constructors

        public HueFilter()
        {
        }
		public HueFilter(LookUpTable hueLookup)
		{
			this.hueLookup=hueLookup;
		}

		#endregion
		
		#region publicProperties

		public LookUpTable HueLookup
		{
			get {return hueLookup;}
			set {hueLookup=value;}
		}
		public int[] MaskIndex
		{
			get {return maskIndex;}
			set {maskIndex=value;}
		}
		public int[] MaskIndexRGB
		{
			get {return maskIndexRGB;}
			set {maskIndexRGB=value;}
		}
		public Bitmap Mask
		{
			get {return mask;}
			set {mask=value;}
		}

		#endregion
		
		#region methods

        /// <summary>
        /// takes as input a RGB image and extracts the H channel
        /// </summary>
        /// <param name="srcImg"></param>
        /// <returns></returns>
        unsafe public Bitmap Apply(Bitmap srcImg)
        {
            // Any other format, 32bpp included, raises ArgumentException before anything is
            // locked.
            if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
            {
                throw (new ArgumentException());
            }
            int w = srcImg.Width;
            int h = srcImg.Height;
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            Bitmap dstImg = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            double value;
            if(maskIndexRGB!=null)
            {
                byte* src = (byte*)srcData.Scan0.ToPointer();
                byte* dst = (byte*)dstData.Scan0.ToPointer();
                fixed (int* srcMask = maskIndexRGB, dstMask = maskIndex)
                {
                    int* src_Index = srcMask;
                    int* dst_Index= dstMask;
                    // The count comes from MaskIndexRGB alone, so MaskIndex needs at least as many
                    // entries; destination pixels that are not listed are never written.
                    for (int i = 0; i < (maskIndexRGB.Length); ++i)
                    {
                        // In 24bpp memory a pixel is stored as blue, green, red, so offset +2 is
                        // red and +0 is blue.
                        value = ColorConverter.GetColorConverter().RGB2Hfast(src[*src_Index+2], src[*src_Index + 1], src[*src_Index]);
                        // Clamping keeps the table index within 0..359, and the ushort cast drops
                        // the fraction: 359.6 becomes 359 and 123.9 becomes 123.
                        if (value < 0) value = 0;
                        else if (value > 359) value = 359;
                        dst[*dst_Index] = hueLookup.valueAt((ushort)value);

                        src_Index = (int*)((long)src_Index + 4);
                        dst_Index = (int*)((long)dst_Index + 4);
                    }
                }
            }
            else
            {
                // Padding bytes at the end of each source row: for w=5 a row holds 15 bytes and
                // the stride is 16, so 1 byte is skipped.
                int dstOffset = srcData.Stride - w * 3;//4-byte alignment
                int dstStride = dstData.Stride;
                int dstOffsetPix = dstStride - w;
                byte* src = (byte*)srcData.Scan0.ToPointer();
                byte* dst = (byte*)dstData.Scan0.ToPointer();
                for (int y = 0; y < h; ++y)
                {
                    for (int x = 0; x < w; ++x, src += 3, ++dst)
                    {

                        value = ColorConverter.GetColorConverter().RGB2Hfast(src[2], src[1], src[0]);
                        if (value < 0) value = 0;
                        else if (value > 359) value = 359;
                        *dst = hueLookup.valueAt((ushort)value);
                    }
                    src += dstOffset;
                    dst += dstOffsetPix;
                }
            }
            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);
            return dstImg;
        }
         
		#endregion
    }
}
