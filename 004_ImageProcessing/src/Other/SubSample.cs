using System.Drawing ;
using System.Drawing.Imaging;

namespace ImageProcessing.Other
{
    public class SubSample : Interfaces.IFilter
    {

        #region IFilter Members

        public Bitmap Apply(Bitmap srcImg)
        {
            return ApplyStatic(srcImg);
        }



        /// <summary>
        /// Subsamples the image by a factor of two in each direction.
        /// </summary>
        /// <param name="srcImg"></param>
        /// <returns></returns>
        public static unsafe Bitmap ApplyStatic(Bitmap srcImg)
        {
            int srcW = srcImg.Width;
            int srcH = srcImg.Height;
            int s = 2; //subsample factor
            int sizeX = s;
            int sizeY = s;

            int w = srcW / sizeX;
            int h = srcH / sizeY;


            // Any format other than 8bpp indexed is read and written as 24bpp RGB.
            PixelFormat srcImgPxf = srcImg.PixelFormat != PixelFormat.Format8bppIndexed ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed ;
            PixelFormat dstImgPxf = srcImg.PixelFormat != PixelFormat.Format8bppIndexed ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed ;

            // locking bits.
            BitmapData srcData = srcImg.LockBits(
                new Rectangle(0, 0, srcW, srcH), ImageLockMode.ReadOnly,
                srcImgPxf);

            Bitmap dstImg = dstImgPxf != PixelFormat.Format8bppIndexed  
                ? new Bitmap(w, h, dstImgPxf) : new Bitmap(w, h, dstImgPxf);
            if (dstImgPxf == PixelFormat.Format8bppIndexed)
                ImageHelper.SetGrayscalePalette(dstImg);

            BitmapData dstData = dstImg.LockBits(
                new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite,
                dstImgPxf);
            int srcStride = srcData.Stride;
            int dstStride = dstData.Stride;

            // Bytes left in the row after the copied pixels, plus one whole row, e.g. stride 12
            // and width 5 gives 12 - 4 + 12 = 20.
            int srcOffset = srcStride - (srcImgPxf != PixelFormat.Format8bppIndexed ? w * sizeX * 3 : w * sizeX); //number of bytes to skip when finishing a row.
            srcOffset = srcOffset  + srcStride * (sizeY - 1) ;

            // Destination padding at the end of each row.
            int dstOffset = dstStride - (dstImgPxf != PixelFormat.Format8bppIndexed ? w * 3 : w); //number of bytes to skip.


            byte* src = (byte*)srcData.Scan0.ToPointer();
            byte* dst = (byte*)dstData.Scan0.ToPointer();

            if (srcImgPxf == PixelFormat.Format8bppIndexed)
            {
                for (int y = 0; y < h; y+=1)
                {
                    for (int x = 0; x < w; ++x)
                    {
                        *dst = *src;
                        src += sizeX;
                        dst += 1;
                    }
                    // increment source to different line.
                    src += srcOffset;
                    // increment dst to skip unwanted.
                    dst += dstOffset;
                }
            }
            else if (srcImgPxf == PixelFormat.Format24bppRgb)
            {
                // each pixel is represented by 3 consecutive bytes,
                // blue, green and red, hence the 3.
                //the increments and decrements are also times 3 to account for this.
                for (int y = 0; y < h; y += 1)
                {
                    for (int x = 0; x < w; ++x)
                    {
                        //read and write
                        dst[2] = src[2]; dst[1] = src[1];  dst[0] = src[0];
                        src += sizeX * 3;
                        dst += 3;
                    }
                    // increment source to different line.
                    src += srcOffset;
                    // increment dst to skip unwanted.
                    dst += dstOffset;
                }
            }

            // unlock images
            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return dstImg;
        }


        #endregion
    }
}
