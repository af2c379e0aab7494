/*
 * Contract for a pixel with an integer location and a colour.
 */
using System.Drawing;

namespace Interfaces
{
    public interface IPixel
    {

        Point Location { get; set; }
        Color PixelColor { get; set; }
    }
}
