using System;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen;
using ElbeRen.ColorSpace;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;

namespace ImageProcessing.Other
{
  /// <summary>
  /// Makes a one-channel float map of saturation minus brightness scaled to 0..1.
  /// </summary>
  public class RgbToSatMinusVal
  {
    public static unsafe FloatImage Apply(Bitmap srcImg)
    {
      if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
      {
        throw new ArgumentException("Bitmap has the wrong pixel format. " +
          "Required: PixelFormat.Format24bppRgb, supplied: " + srcImg.PixelFormat);
      }

      int width = srcImg.Width;
      int height = srcImg.Height;

      // lock source bitmap data
      BitmapData srcData = srcImg.LockBits(
        new Rectangle(0, 0, width, height),
        ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

      ColorConverter cc = ColorConverter.GetColorConverter();

      // create new image
      FloatImage dstImg = new FloatImage(width, height, 1);

      // Padding bytes at the end of each row; stride can be larger than width times three.
      int srcOffset = srcData.Stride - width * 3;
     

      byte* src = (byte*)srcData.Scan0.ToPointer();
      float[] dst = dstImg.ImageData;
      double sat, val;

      fixed (float* dstOrg = dst)
      {
        // we will traverse through the entire float buffer 1 by 1
        // into which all the data will be stored.
        float* dstTrav =  dstOrg;
      
        // do the processing job
        for (int y = 0; y < height; y++)
        {
          for (int x = 0; x < width; x++, src += 3, dstTrav += 1)
          {
            // convert
            sat = cc.RGB2Sfast(src[2], src[1], src[0]);
            val = ColorConverter.RGB2V(src[2], src[1], src[0]);

            *dstTrav = (float)(sat - val/255.0);
          }
          
          // hop to the next row
          src += srcOffset;
        }
      }

      // unlock image
      srcImg.UnlockBits(srcData);

      return dstImg;
    }
  }
}
