/*
 * A plain holder for a pixel's position and color that implements IPixel.
 */
using System.Drawing;
using Interfaces;

namespace GuiTools.OverlayObjects
{
    public class Pixel : IPixel
    {
        public Pixel(Point location, Color pixelColor)
        {
            Location = location;
            PixelColor = pixelColor;
        }

        #region IPixel Members

        public Point Location { get; set; }
        public Color PixelColor { get; set; }

        /// <summary>
        /// The empty pixel sits at (0, 0) with Color.Empty.
        /// </summary>
        public static Pixel getEmptyPixel()
        {
            return new Pixel(new Point(0, 0), Color.Empty);
        }    

        #endregion
    }
}
