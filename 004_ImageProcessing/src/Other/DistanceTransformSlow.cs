/*
 * Builds an 8-bit image through MaxDistance rounds of BinaryShrink on a working copy. Each round k
 * takes the Difference between the image before and after the shrink, passes it through Min built
 * from k, and merges it into the accumulated result with Max. What remains after the last round
 * goes through Min with MaxDistance and is merged the same way. A grayscale palette is set on the
 * result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;




namespace ImageProcessing.Other
{
    public class DistanceTransformSlow : Interfaces.IFilter
    {

        private int maxDistance = 10;

        public int MaxDistance
        {
            get { return maxDistance; }
            set {
                // Round numbers are cast to byte, so values above 255 are refused.
                if (value > 255)
                    throw new ArgumentException("This is only implemented to a maximum of 255.");
                maxDistance = value; }
        }
	    

        #region IFilter Members

        public Bitmap Apply(Bitmap srcImg)
        {

            
            //convert to 8 bit indexed
            Bitmap biImg;
            // The code works on an 8-bit copy, so the caller's bitmap is never shrunk or disposed
            // here.
            if (srcImg.PixelFormat != PixelFormat.Format8bppIndexed)
                biImg = ImageHelper.ConvertTo8bppIndexed(srcImg);
            else
                biImg = (Bitmap)srcImg.Clone();

            Bitmap currentImg = new Bitmap(srcImg.Width, srcImg.Height, PixelFormat.Format8bppIndexed);
            Bitmap currentImg_dup = ImageHelper.Clone(biImg);
            ImageProcessing.BinaryShrink se = new BinaryShrink();
            ImageProcessing.Mathematical.Max maxUnion = new ImageProcessing.Mathematical.Max();

            for (int k = 1; k < maxDistance + 1; ++k)
            {
                // Each round's input is disposed once its difference is taken, so only the shrunk
                // copy carries into the next round.
                Bitmap cumur_shrinked = currentImg_dup;
                se = new BinaryShrink();
                currentImg_dup = null;
                currentImg_dup = se.Apply(cumur_shrinked);

                ImageProcessing.Mathematical.Difference diff;
                diff = null;
                diff = new ImageProcessing.Mathematical.Difference(currentImg_dup);
                Bitmap Current_Canvas_filered_diff = diff.Apply(cumur_shrinked);
                cumur_shrinked.Dispose();
                cumur_shrinked = null;
                // Round k is cast to byte here, which the 255 limit on MaxDistance keeps in range.
                ImageProcessing.Mathematical.Min min = new ImageProcessing.Mathematical.Min((byte)k);
                Bitmap tmpResModUni = min.Apply(Current_Canvas_filered_diff);
                Current_Canvas_filered_diff.Dispose();
                Current_Canvas_filered_diff = null;
                //Union(OR) with previous result
                maxUnion = new ImageProcessing.Mathematical.Max();
                maxUnion.OtherImage = currentImg;
                currentImg = maxUnion.Apply(tmpResModUni);
                tmpResModUni.Dispose();
                tmpResModUni = null;

                // Forces a collection each round, after that round's intermediate bitmaps are
                // disposed.
                System.GC.Collect();



            }//end of shrinking loop


            // Pixels still left after the last shrink are added, capped at maxDistance.
            maxUnion.OtherImage = currentImg;
            currentImg = maxUnion.Apply(new ImageProcessing.Mathematical.Min((byte)maxDistance).Apply(currentImg_dup));

            // The palette is set last so the stored values display as gray levels.
            ImageHelper.SetGrayscalePalette(currentImg);

            return currentImg;
        }

        #endregion

    }

}
