/*
 * Contract for a named source that yields bitmaps one at a time, with optional pixel padding on
 * each side.
 */
using System.Drawing;

namespace Interfaces
{
    public interface IImageSource
    {
        Bitmap getImage();
        string Name { get; set; }
        bool Padding { get; set; }
        void setPadding(int aLeftPixelPadding, int aRightPixelPadding, int aTopPixelPadding, int aBottomPixelPadding);
        bool IsImageSourceIndexed { get; set; }
    }
}
