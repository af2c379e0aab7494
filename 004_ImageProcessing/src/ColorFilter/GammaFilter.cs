using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;

namespace ImageProcessing.ColorFilter
{
    /// <summary>
    /// Applies gamma correction by redrawing the source through GDI+ image attributes.
    /// </summary>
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
            // The result keeps the source pixel format; Graphics.FromImage throws for indexed
            // formats, so 8bpp indexed input fails here.
            Bitmap dstImg = new Bitmap(w, h, srcImg.PixelFormat);
            using (ImageAttributes imgAtt = new ImageAttributes())
            {
                imgAtt.SetGamma(aGamma);
                using (Graphics comp = Graphics.FromImage(dstImg))
                {
                    Rectangle rect = new Rectangle(new Point(0, 0), new Size(w, h));

                    // Drawing into a rectangle of the same size keeps the scale at 1:1, so only
                    // the gamma changes the pixels.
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
