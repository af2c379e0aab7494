/*
 * Recolours a 24bpp RGB bitmap through lookup tables indexed by the full 24-bit colour. When
 * RgbLookUp is set, each pixel becomes one byte in a new 8bpp indexed bitmap. Otherwise RLookUp,
 * GLookUp and BLookUp each supply one channel of a new 24bpp bitmap. On either path, a non-null
 * MaskIndexRGB limits the work to the listed pixel offsets, paired with MaskIndex in the
 * destination; without it every pixel is converted row by row. The tables and masks are set
 * through properties before Apply, which returns a new bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.ColorFilter
{
    public class RgbFilter
    {
        #region localvariables

        //assume rgbLookUp has 256*256*256 entries
        private byte[] rgbLookUp;
        /// <summary>
        /// Per-channel tables used when rgbLookUp is null; each is indexed the same way as
        /// rgbLookUp, so each needs an entry for every packed colour.
        /// </summary>
        private byte[] rLookUp;
        private byte[] gLookUp;
        private byte[] bLookUp;

        private Bitmap mask;
		// Mask processing indices
		private int[] maskIndexRGB;
		/// <summary>
		/// Byte offsets into the locked destination data, paired by position with MaskIndexRGB,
		/// whose entries are the byte offsets of a pixel's blue byte in the locked source.
		/// </summary>
		private int[] maskIndex;
		
		#endregion

		#region constructors

        public RgbFilter()
        {
        }

		public RgbFilter(byte[] rgbLookUp)
		{
			this.rgbLookUp=rgbLookUp;
		}

		#endregion
		
		#region publicProperties
      

        public byte[] RgbLookUp
        {
            get { return rgbLookUp; }
            set { rgbLookUp = value; }
        }
		public byte[] RLookUp
		{
			get {return rLookUp;}
			set {rLookUp=value;}
		}
		public byte[] GLookUp
		{
			get {return gLookUp;}
			set {gLookUp=value;}
		}
		public byte[] BLookUp
		{
			get {return bLookUp;}
			set {bLookUp=value;}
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
        unsafe public Bitmap Apply(Bitmap srcImg)
        {

            // Only 24bpp RGB is accepted, and the check runs before any LockBits call, so a
            // rejected bitmap is never locked.
            if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
            {
                throw (new ArgumentException());
            }
            int w = srcImg.Width;
            int h = srcImg.Height;
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, w, h),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            // create grayscale image
            //check grayscale lookup or use the per-channel lookups

            if (rgbLookUp != null)
            {
                #region rgbtogrey conversion
                // A non-null RgbLookUp selects this grey path and takes precedence over the
                // per-channel tables, which are then ignored.
                Bitmap dstImg = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
                BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

                if (maskIndexRGB != null)
                {
                    byte* src = (byte*)srcData.Scan0.ToPointer();
                    byte* dst = (byte*)dstData.Scan0.ToPointer();
                    fixed (byte* srcRgbLUT = rgbLookUp)
                    {
                        fixed (int* srcMask = maskIndexRGB, dstMask = maskIndex)
                        {
                            byte* srcLut = srcRgbLUT;
                            int* src_Index = srcMask;
                            int* dst_Index = dstMask;
                            for (int i = 0; i < (maskIndexRGB.Length); ++i)
                            {
                                // The index packs the colour as R + G*256 + B*65536; for R=1, G=2,
                                // B=3 that gives 1 + 512 + 196608 = 197121.
                                dst[*dst_Index] = srcLut[src[*src_Index + 2] + (src[*src_Index + 1] << 8) + (src[*src_Index] << 16)];

                                // Each index pointer moves four bytes, one int entry; the count
                                // comes from MaskIndexRGB only, and destination pixels that are
                                // not listed are not written.
                                src_Index = (int*)((long)src_Index + 4);
                                dst_Index = (int*)((long)dst_Index + 4);
                            }
                        }
                    }
                }
                else
                {
                    // Bytes left at the end of each source row, stride minus 3*w; for w=5 that is
                    // 16-15=1, and the pointer skips them after each row.
                    int dstOffset = srcData.Stride - w * 3;//4-byte alignment
                    int dstStride = dstData.Stride;
                    // The 8bpp destination rows are padded separately, so w=5 with a stride of 8
                    // skips 3 bytes.
                    int dstOffsetPix = dstStride - w;
                    byte* src = (byte*)srcData.Scan0.ToPointer();
                    byte* dst = (byte*)dstData.Scan0.ToPointer();
                    for (int y = 0; y < h; ++y)
                    {
                        for (int x = 0; x < w; ++x, src += 3, ++dst)
                        {
                            *dst = rgbLookUp[src[2] + (src[1]<<8) + (src[0]<<16)];
                        }
                        src += dstOffset;
                        dst += dstOffsetPix;
                    }
                }
                dstImg.UnlockBits(dstData);
                srcImg.UnlockBits(srcData);
                return dstImg;
                #endregion
            }
            else
            {
                #region rgb to rgb lut conversion
                // Without RgbLookUp, all three channel tables must be set, because each pixel
                // reads one entry from every table.
                Bitmap dstImg = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                {
                    {
                        if (maskIndexRGB != null)
                        {
                            byte* src = (byte*)srcData.Scan0.ToPointer();
                            byte* dst = (byte*)dstData.Scan0.ToPointer();
                            // fixed pins the three tables so the raw pointers stay valid while the
                            // garbage collector runs.
                            fixed (byte* R_lut = rLookUp, G_lut=gLookUp,B_lut=bLookUp)
                            {
                                fixed (int* srcMask = maskIndexRGB, dstMask = maskIndex)
                                {
                                    byte* srcR_lut = R_lut;
                                    byte* srcG_lut = G_lut;
                                    byte* srcB_lut = B_lut;
                                    int* src_Index = srcMask;
                                    int* dst_Index = dstMask;
                                    for (int i = 0; i < (maskIndexRGB.Length); ++i)
                                    {
                                        // Red goes to offset +2 and blue to +0, matching the blue,
                                        // green, red byte order of 24bpp memory; all three tables
                                        // are read with the same packed colour.
                                        dst[*dst_Index + 2] = srcR_lut[src[*src_Index + 2] + (src[*src_Index + 1] << 8) + (src[*src_Index] << 16)];
                                        dst[*dst_Index + 1] = srcG_lut[src[*src_Index + 2] + (src[*src_Index + 1] << 8) + (src[*src_Index] << 16)];
                                        dst[*dst_Index] = srcB_lut[src[*src_Index + 2] + (src[*src_Index + 1] << 8) + (src[*src_Index] << 16)];

                                        src_Index = (int*)((long)src_Index + 4);
                                        // The destination index pointer moves four bytes, one
                                        // int, per pixel like the source, so MaskIndex needs as
                                        // many entries as MaskIndexRGB.
                                        dst_Index = (int*)((long)dst_Index + 4);
                                    }
                                }
                            }
                        }
                        else
                        {
                            int dstOffset = srcData.Stride - w * 3;//4-byte alignment
                            int dstStride = dstData.Stride;
                            // Here the destination is also 24bpp, so its row skip is stride minus
                            // 3*w, the same formula as for the source.
                            int dstOffsetPix = dstStride - (w * 3);
                            byte* src = (byte*)srcData.Scan0.ToPointer();
                            byte* dst = (byte*)dstData.Scan0.ToPointer();
                            for (int y = 0; y < h; ++y)
                            {
                                for (int x = 0; x < w; ++x, src += 3, dst += 3)
                                {
                                    dst[2] = rLookUp[src[2] + (src[1] << 8) + (src[0] << 16)];
                                    dst[1] = gLookUp[src[2] + (src[1] << 8) + (src[0] << 16)];
                                    dst[0] = bLookUp[src[2] + (src[1] << 8) + (src[0] << 16)];
                                }
                                src += dstOffset;
                                dst += dstOffsetPix;
                            }
                        }
                        // Both bitmaps are unlocked before the new one is returned, so each can be
                        // used again by the caller.
                        dstImg.UnlockBits(dstData);
                        srcImg.UnlockBits(srcData);
                        return dstImg;
                    }
                }

                #endregion


            }
        
        
        }
        #endregion
    }
}
