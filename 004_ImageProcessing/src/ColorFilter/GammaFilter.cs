/*
 * Brightens or darkens a bitmap by a gamma exponent. Apply passes the stored Gamma, which is 1.0
 * by default, to ApplyStatic. ApplyStatic draws the whole source once onto a new bitmap of the
 * same size, through an ImageAttributes that carries that gamma. The source is only read, and each
 * call returns a new bitmap that the caller owns.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;

namespace ImageProcessing.ColorFilter
{
    public class GammaFilter : IFilter
    {
        #region localVariables

        private float gamma = 1.0f;
			
		#endregion

		#region publicProperties

        public float Gamma
        {
            get { return gamma; }
            set { gamma = value; }
        }
        #endregion
        
		#region constructors

		#endregion
		
		#region methods

        public static Bitmap ApplyStatic(Bitmap srcImg, float aGamma)
        {
            int w = srcImg.Width;
            int h = srcImg.Height;
            // The result keeps the source pixel format, except that indexed formats become 32bpp
            // ARGB because Graphics.FromImage cannot draw on them.
            Bitmap dstImg = new Bitmap(w, h, (srcImg.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : srcImg.PixelFormat);
            using (ImageAttributes imgAtt = new ImageAttributes())
            {
                // SetGamma has effect only because imgAtt is passed to the DrawImage call below,
                // which applies it over the whole drawn rectangle.
                imgAtt.SetGamma(aGamma);
                using (Graphics comp = Graphics.FromImage(dstImg))
                {
                    Rectangle rect = new Rectangle(new Point(0, 0), new Size(w, h));

                    comp.DrawImage(srcImg, rect, 0, 0, w, h, GraphicsUnit.Pixel, imgAtt);

                }
            }
            return dstImg;
        }
        public Bitmap Apply(Bitmap srcImg)
        {
            return ApplyStatic(srcImg,gamma);
        }
        #endregion
    }
}
